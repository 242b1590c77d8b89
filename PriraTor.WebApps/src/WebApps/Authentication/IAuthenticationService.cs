using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Principal;

namespace PriraTor.WebApps.Authentication
{
    /// <summary>
    /// A sign-in provider (none, local users, directory): validates credentials, maps the
    /// principal of a request to the provider's claims principal, and lists its users and groups.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// The authentication type URI of the principals this provider issues.
        /// </summary>
        string ServiceType { get; }

        ClaimsPrincipal MapAuthenticatedUser(IPrincipal user);

        IEnumerable<GroupSummary> GetGroups();

        IEnumerable<UserSummary> GetUsers(IUserSearchFilter filter);

        bool TryValidateUser(string username, string password, out ClaimsPrincipal user);
    }
}
