using System.Security.Claims;
using System.Security.Principal;

namespace PriraTor.WebApps.Util
{
    /// <summary>
    /// Reads the user id (NameIdentifier claim) and email (Email claim) that sign-in puts on the
    /// principal. A principal without the claim gives null.
    /// </summary>
    public static class IdentityHelper
    {
        public static string GetUserId(this IPrincipal user) => findClaim(user, ClaimTypes.NameIdentifier);

        public static string GetEmail(this IPrincipal user) => findClaim(user, ClaimTypes.Email);

        private static string findClaim(IPrincipal user, string claimType) =>
            (user as ClaimsPrincipal)?.FindFirst(claimType)?.Value
            ?? (user?.Identity as ClaimsIdentity)?.FindFirst(claimType)?.Value;
    }
}
