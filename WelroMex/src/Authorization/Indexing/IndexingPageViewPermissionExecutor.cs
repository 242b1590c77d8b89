/*
 * Decides view access to indexing pages and lists the users who hold it. The outer executor takes
 * a request only when the resource names a page and the operation is the page view operation.
 * createInstance then asks the injected factory for an Instance, which does the work. Instance
 * reads the stored permissions for that exact resource and keeps those for the requested
 * operation. It then either tests one principal against them or expands their grants into users
 * through the authentication service.
 */
namespace WelroMex.Authorization.Indexing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Claims;
    using System.Security.Principal;
    using System.Text.RegularExpressions;
    using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
    using PriraTor.WebApps.Authentication;
    using PriraTor.WebApps.Authorization;
    using PriraTor.WebApps.Authorization.Agents;
    using WelroMex.Authorization.Executors;
    using WelroMex.Authorization.Testing;

    internal class IndexingPageViewPermissionExecutor : AbstractPermissionExecutor<IndexingPageViewPermissionExecutor.Instance>
    {
        /// <summary>
        /// Called on every createInstance; this class holds no other state.
        /// </summary>
        private readonly Func<Instance> _instanceFactory;

        public IndexingPageViewPermissionExecutor(Func<Instance> instanceFactory)
        {
            _instanceFactory = instanceFactory;
        }

        public override bool Handles(string resource, string operation)
        {
            // Both parts must hold, so a page resource with another operation, or this operation
            // on another resource, is not handled here.
            return isResource(resource) && operation == "http://webapps.prirator.com/authorization/operations/indexing/page#view";
        }

        private static bool isResource(string resource)
        {
            return Instance.GetPageId(resource) != null;
        }

        protected override Instance createInstance()
        {
            return _instanceFactory();
        }

        public class Instance : ExecutorInstanceBase
        {
            private readonly IPermissionsRepository _permissionsRepository;
            private readonly IAuthenticationService _authService;

            public Instance(IPermissionsRepository permissionsRepository, IAuthenticationService authService)
            {
                _permissionsRepository = permissionsRepository;
                _authService = authService;
            }

            public override bool Authorize(IPrincipal principal, string resource, string operation)
            {
                // A failed guard denies before any permissions are read.
                if (!guard(resource, operation))
                {
                    return false;
                }

                // Only claims-based principals can be tested; any other IPrincipal, or null, makes
                // the as-cast yield null and is refused.
                var claimsPrincipal = principal as ClaimsPrincipal;
                if (claimsPrincipal is null)
                {
                    return false;
                }

                var permissions = pagePermissions(resource, operation);
                // Testing here is pessimistic; result is used only when Test returns true, and
                // otherwise the method falls through to a denial.
                if (PermissionTester.Test(claimsPrincipal, permissions, out var result, TestOptimism.Pessimistic))
                {
                    return result;
                }
                return false;
            }

            public override IEnumerable<UserSummary> Authorized(string resource, string operation)
            {
                var permissions = pagePermissions(resource, operation);
                return GetAuthorized(permissions);
            }

            private IEnumerable<UserSummary> GetAuthorized(IEnumerable<IPermission> permissions)
            {
                // Only grant entries add users; deny entries play no part in this list.
                var grants = permissions.Where(permission => permission.Grant);

                // ToList runs every service query before returning. The comparer keeps a user
                // reached by several grants, such as once by role and once by id, to a single
                // entry.
                return grants
                    .SelectMany(permission =>
                    {
                        switch (permission.Agent)
                        {
                            // Authenticated and global agents both expand to every user the
                            // service returns for an empty filter.
                            case AuthenticatedAgent _:
                            case GlobalAgent _:
                                return _authService.GetUsers(new UserSearchFilter());

                            case RoleAgent agent:
                                return _authService.GetUsers(new UserSearchFilter { Role = agent.RoleId });
                            case UserAgent agent:
                                return _authService.GetUsers(new UserSearchFilter { Id = agent.UserId });

                            // Agent kinds not listed here add no users.
                            default:
                                return Enumerable.Empty<UserSummary>();
                        }
                    })
                    .Distinct(new UserEqualityComparer())
                    .ToList();
            }

            private IEnumerable<IPermission> pagePermissions(string resource, string operation)
            {
                // Matches on the exact resource string, then keeps entries whose Operation equals
                // the requested one.
                return _permissionsRepository.ForResource(resource).Where(p => p.Operation == operation);
            }

            private bool guard(string resource, string operation)
            {
                return operation == "http://webapps.prirator.com/authorization/operations/indexing/page#view" || GetPageId(resource) != null;
            }

            protected internal static string GetPageId(string resource)
            {
                // Captures everything after page# up to the end, so a resource ending in page#home
                // gives home. That value is returned when the match has two groups, otherwise
                // null.
                var match = Regex.Match(resource, @"http:\/\/webapps\.prirator\.com\/resource\/indexing\/page#(.+)$");
                return match.Groups.Count == 2 ? match.Groups[1].Value : null;
            }
        }
    }
}
