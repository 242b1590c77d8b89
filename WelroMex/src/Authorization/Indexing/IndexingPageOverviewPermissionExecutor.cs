/*
 * Decides whether a principal may perform the page overview operation on an indexing page
 * resource, and lists the users allowed to. Handles accepts a request, and the injected factory
 * supplies the Instance that does the work. The Instance filters the repository's permissions for
 * that resource down to the requested operation. It then tests them pessimistically against the
 * principal's claims, or turns the granting entries into a distinct list of user summaries through
 * the authentication service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.RegularExpressions;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Agents;
using WelroMex.Authorization.Testing;
using WelroMex.Authorization.Executors;

namespace WelroMex.Authorization.Indexing
{
    internal class IndexingPageOverviewPermissionExecutor :
        AbstractPermissionExecutor<IndexingPageOverviewPermissionExecutor.Instance>
    {
        /// <summary>
        /// Called by createInstance each time an Instance is needed; the factory alone controls
        /// whether that object is new or reused.
        /// </summary>
        private readonly System.Func<Instance> _instanceFactory;

        public IndexingPageOverviewPermissionExecutor(System.Func<Instance> instanceFactory)
        {
            _instanceFactory = instanceFactory;
        }

        public override bool Handles(string resource, string operation)
        {
            // A parseable page id and the exact overview operation string are both required before
            // this executor takes a request.
            return isResource(resource) && operation == "http://webapps.prirator.com/authorization/operations/indexing/page#overview";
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
                // The guard uses 'or', so a matching operation or a parseable page resource alone
                // lets the check continue.
                if (!guard(resource, operation)) return false;

                var claimsPrincipal = principal as ClaimsPrincipal;
                // A principal that is not a ClaimsPrincipal cannot be tested against claims and is
                // refused.
                if (claimsPrincipal == null) return false;

                var pagePermissions = this.pagePermissions(resource, operation);

                // When the tester returns false it reached no verdict, and the method then denies
                // rather than trusting the out value.
                if (PermissionTester.Test(claimsPrincipal, pagePermissions, out var authorized, TestOptimism.Pessimistic))
                    return authorized;

                return false;
            }

            public override IEnumerable<UserSummary> Authorized(string resource, string operation)
            {
                var permissions = pagePermissions(resource, operation);

                return GetAuthorized(permissions);
            }

            private IEnumerable<UserSummary> GetAuthorized(IEnumerable<IPermission> permissions)
            {
                // Only granting permissions are expanded; deny entries contribute no users here.
                var grant = permissions.Where(permission => permission.Grant);

                return grant.SelectMany(permission =>
                    {
                        IAgent agent = permission.Agent;

                        // An authenticated or global agent triggers a search with a blank filter,
                        // while role and user agents restrict the search by RoleId or Id; unknown
                        // agent types yield an empty sequence.
                        if (agent is AuthenticatedAgent || agent is GlobalAgent)
                        {
                            return _authService.GetUsers(new UserSearchFilter());
                        }
                        if (agent is RoleAgent roleAgent)
                        {
                            return _authService.GetUsers(new UserSearchFilter {Role = roleAgent.RoleId});
                        }
                        if (agent is UserAgent userAgent)
                        {
                            return _authService.GetUsers(new UserSearchFilter {Id = userAgent.UserId});
                        }

                        return Enumerable.Empty<UserSummary>();
                    })
                    .Distinct(new UserEqualityComparer()).ToList();
            }

            private IEnumerable<IPermission> pagePermissions(string resource, string operation)
            {
                // Keeps entries whose Operation equals the requested string exactly; the Where
                // runs lazily when the result is enumerated.
                return _permissionsRepository.ForResource(resource).Where(p => p.Operation == operation);
            }

            private bool guard(string resource, string operation)
            {
                return operation == "http://webapps.prirator.com/authorization/operations/indexing/page#overview" ||
                       GetPageId(resource) != null;
            }

            protected internal static string GetPageId(string resource)
            {
                // Unanchored at the start; the capture after 'page#' must be non-empty and runs to
                // the end of the string, e.g. '...indexing/page#p1' yields 'p1'.
                var matched = Regex.Match(resource,
                    @"http:\/\/webapps\.prirator\.com\/resource\/indexing\/page#(.+)$");
                // Returns the captured id only when the collection holds exactly the whole match
                // and one capture; otherwise null.
                return matched.Groups.Count == 2 ? matched.Groups[1].Value : null;
            }
        }
    }
}
