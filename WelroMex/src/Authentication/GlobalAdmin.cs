/*
 * Builds the fixed administrator principal: name and identifier "admin", the administrator role
 * and a local email, under the caller's authentication type, with identifier and role claim types
 * as its name and role types.
 */
using System.Security.Claims;

namespace WelroMex.Authentication
{
    public static class GlobalAdmin
    {
        internal static ClaimsPrincipal Create(string authenticationType)
            => new ClaimsPrincipal(
                new ClaimsIdentity(
                    new[]
                    {
                        new Claim(ClaimTypes.Name, "admin"),
                        new Claim(ClaimTypes.NameIdentifier, "admin"),
                        new Claim(ClaimTypes.Role, "http://ewa.prirator.com.au/security/roles/administrator"),
                        new Claim(ClaimTypes.Email, "admin@localhost.ewa")
                    }, authenticationType, ClaimTypes.NameIdentifier, ClaimTypes.Role));
    }
}
