/*
 * Supplies one claims principal carrying fixed name and name-identifier claims. The first read of
 * Instance builds it, and later reads return the copy held in the static field. ThumbnailRendering
 * assigns it as the thread principal.
 */
using System.Security.Claims;
using System.Security.Principal;

namespace WelroMex.Infrastructure.Scheduler
{
    internal class BackgroundWorkerPrincipal
    {
        static IPrincipal _bgw;
        public static IPrincipal Instance => _bgw ?? (_bgw = GetNewInstance());

        static IPrincipal GetNewInstance()
        {
            var claimsIdentity = new ClaimsIdentity();
            claimsIdentity.AddClaim(new Claim(ClaimTypes.Name, "PriraTor Background Worker"));
            claimsIdentity.AddClaim(new Claim(ClaimTypes.NameIdentifier, "com.prirator.webapps.bgw"));
            var principal = new ClaimsPrincipal();
            principal.AddIdentity(claimsIdentity);
            return principal;
        }
    }
}
