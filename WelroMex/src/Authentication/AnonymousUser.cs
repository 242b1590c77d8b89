/*
 * Builds a principal whose only identity has no claims and no authentication type.
 */
using System.Security.Claims;

namespace WelroMex.Authentication
{
    public static class AnonymousUser
    {
        internal static ClaimsPrincipal Create()
        {
            return new ClaimsPrincipal(new ClaimsIdentity());
        }
    }
}
