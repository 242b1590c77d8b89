// Stand-in for the identity extension methods of Microsoft.AspNet.Identity.Core, which no registry here
// serves: the user id is the identity's name-identifier claim, the user name its Name.
using System.Security.Claims;
using System.Security.Principal;

namespace Microsoft.AspNet.Identity
{
    public static class IdentityExtensions
    {
        /// <summary>
        /// The name-identifier claim of a claims identity; null when there is none.
        /// </summary>
        public static string GetUserId(this IIdentity identity)
        {
            return (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.NameIdentifier)?.Value;
        }

        public static string GetUserName(this IIdentity identity)
        {
            return identity?.Name;
        }
    }
}
