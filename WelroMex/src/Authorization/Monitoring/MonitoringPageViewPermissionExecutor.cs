/*
 * Decides access to monitoring pages and lists who may view them. The outer executor recognises
 * the page view operation on a monitoring page resource and hands out instances from an injected
 * factory. Each instance fetches the resource's permission records from the repository and keeps
 * those for the requested operation. It then either tests them against a claims principal or
 * expands the granting ones into user summaries through the authentication service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Claims;
using System.Security.Principal;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Agents;
using WelroMex.Authorization.Executors;
using WelroMex.Authorization.Testing;

namespace WelroMex.Authorization.Monitoring
{
    internal class MonitoringPageViewPermissionExecutor : AbstractPermissionExecutor<MonitoringPageViewPermissionExecutor.Instance>
    {
        /// <summary>
        /// Every call to createInstance asks this factory, so instance lifetime is set by whoever
        /// supplies it.
        /// </summary>
        private readonly Func<Instance> _instanceFactory;

        public MonitoringPageViewPermissionExecutor(Func<Instance> instanceFactory)
        {
            _instanceFactory = instanceFactory;
        }

        /// <summary>
        /// Both parts must match: a monitoring page resource and exactly the page view operation.
        /// </summary>
        public override bool Handles(string resource, string operation)
        {
            return isResource(resource) && operation == "http://webapps.prirator.com/authorization/operations/monitoring/page#view";
        }

        private static bool isResource(string resource)
        {
            return Instance.GetPageId(resource) != null;
        }

        protected override Instance createInstance() => _instanceFactory();

        public class Instance : ExecutorInstanceBase
        {
            private readonly IPermissionsRepository _permissionsRepository;
            private readonly IAuthenticationService _authService;

            public Instance(IPermissionsRepository permissionsRepository, IAuthenticationService authService)
            {
                _permissionsRepository = permissionsRepository;
                _authService = authService;
            }

            public override bool Authorize(IPrincipal principal, string resource, string operation) {

                if (!guard(resource, operation)) return false;
                // Only claims principals can be tested; any other principal, including null, is
                // refused.
                if (!(principal is ClaimsPrincipal claimsPrincipal)) return false;

                var permissions = pagePermissions(resource, operation);

                // Pessimistic testing: when the tester reports no outcome the request is refused;
                // otherwise its computed result stands.
                if (!PermissionTester.Test(claimsPrincipal, permissions, out var result, TestOptimism.Pessimistic)) return false;

                return result;
            }

            public override IEnumerable<UserSummary> Authorized(string resource, string operation) => GetAuthorized(pagePermissions(resource, operation));

            private IEnumerable<UserSummary> GetAuthorized(IEnumerable<IPermission> permissions)
            {

                // Only granting records are expanded into users.
                var grantPermissions = permissions.Where(permission => permission.Grant);

                // Overlapping grants, such as a user listed directly and also through a role, are
                // merged by the distinct step with UserEqualityComparer. The list is then built
                // once.
                return grantPermissions.SelectMany(permission =>
                {
                    // Authenticated and global agents expand to every user through an empty search
                    // filter, and roles expand to their members. User agents give that single id,
                    // and any other agent type adds nobody.
                    switch (permission.Agent)
                    {
                        case AuthenticatedAgent _:
                        case GlobalAgent _:
                            return _authService.GetUsers(new UserSearchFilter());
                        case RoleAgent roleAgent:
                            return _authService.GetUsers(new UserSearchFilter { Role = roleAgent.RoleId});
                        case UserAgent userAgent:
                            return _authService.GetUsers(new UserSearchFilter {Id = userAgent.UserId});
                       default:
                            return Enumerable.Empty<UserSummary>();
                    }
                })
               .Distinct(new UserEqualityComparer())
               .ToList();
            }

            /// <summary>
            /// Filtering by operation means records for other operations on the same resource are
            /// ignored.
            /// </summary>
            private IEnumerable<IPermission> pagePermissions(string resource, string operation) => _permissionsRepository
                .ForResource(resource)
                .Where(p => p.Operation == operation);

            private bool guard(string resource, string operation) =>
                operation == "http://webapps.prirator.com/authorization/operations/monitoring/page#view" ||
                GetPageId(resource) != null;

            protected internal static string GetPageId(string resource)
            {
                // Captures everything after page# up to the end; for example, a resource ending in
                // /monitoring/page#42 gives the id 42.
                var match = Regex.Match(resource, @"http:\/\/webapps\.prirator\.com\/resource\/monitoring\/page#(.+)$");

                return match.Groups.Count == 2 ? match.Groups[1].Value : null;
            }
        }
    }
}
