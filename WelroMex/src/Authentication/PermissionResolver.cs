/*
 * Converts permissions into users in two ways. One overload expands role and user permissions into
 * the users they name through the authentication service. The other filters a supplied user list
 * by walking the permissions in order until one decides for each user. Duplicate users from
 * overlapping permissions are collapsed with the executors' shared user comparer.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Agents;
using WelroMex.Authorization;
using WelroMex.Authorization.Executors;

namespace WelroMex.Authentication
{
    public class PermissionResolver
    {
        private readonly IAuthenticationService _authentication;

        public PermissionResolver(IAuthenticationService authentication)
        {
            _authentication = authentication;
        }

        public IEnumerable<UserSummary> Resolve(IEnumerable<IPermission> permissions)
        {
            // Expands every permission, whether it grants or denies. Only role and user agents
            // produce lookups, so authenticated, global and claims permissions add nobody.
            return permissions
                .Select(resolve)
                .SelectMany(u => u)
                .Distinct(new ExecutorInstanceBase.UserEqualityComparer());
        }

        public IEnumerable<UserSummary> Resolve(IEnumerable<UserSummary> users, IEnumerable<IPermission> permissions)
        {
            // With no permissions the input is returned unchanged. Otherwise the filter is
            // deferred, and passes runs for each user only when the result is enumerated.
            if (permissions.Any())
            {
                return users.Where(u => passes(u, permissions));
            }

            return users;
        }

        private bool passes(UserSummary userSummary, IEnumerable<IPermission> permissions)
        {
            // The first permission that speaks for the user wins. Authenticated and global agents
            // admit the user without consulting Grant, and claims agents are skipped. A matching
            // role or user returns its Grant, so a deny listed before a grant excludes the user.
            // If nothing matches, the user is excluded.
            foreach (var p in permissions)
            {
                switch (p.Agent)
                {
                    case AuthenticatedAgent _:
                        return true;
                    case ClaimsAgent _:
                        continue;
                    case GlobalAgent _:
                        return true;
                    case RoleAgent g when userSummary.Roles.Any(r => r == g.RoleId):
                        return p.Grant;
                    case UserAgent g when userSummary.Id == g.UserId:
                        return p.Grant;
                }
            }

            return false;
        }

        private IEnumerable<UserSummary> resolve(IPermission permission)
        {
            switch (permission.Agent)
            {
                case RoleAgent r:
                    return _authentication.GetUsers(new UserSearchFilter {Role = r.RoleId});
                case UserAgent u:
                    return _authentication.GetUsers(new UserSearchFilter {Id = u.UserId});
            }

            return Enumerable.Empty<UserSummary>();
        }

    }
}
