/*
 * Authorizes access to indexing queue types in two stages. The principal must first be able to
 * view the indexing page that lists the queue type; only then are the permissions stored for the
 * queue type tested pessimistically. Listing authorized users follows the same order: the page's
 * viewers come from the permissions service and are narrowed by the queue type's permissions. The
 * outer executor claims any resource that carries a parseable queue type id, whatever the
 * operation, and builds a fresh instance for each use.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.RegularExpressions;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using WelroMex.Authentication;
using WelroMex.Authorization.Executors;
using WelroMex.Authorization.Testing;

namespace WelroMex.Authorization.Indexing
{
    internal class QueueTypePermissionExecutor : AbstractPermissionExecutor<QueueTypePermissionExecutor.Instance>
    {
        private readonly Func<Instance> _instanceFactory;

        public QueueTypePermissionExecutor(Func<Instance> instanceFactory)
        {
            _instanceFactory = instanceFactory;
        }

        public override bool Handles(string resource, string operation)
        {
            // The operation is not checked here, so every operation on a queue type resource is
            // routed to this executor.
            return isResource(resource);
        }

        private static bool isResource(string resource)
        {
            return Instance.GetTypeId(resource).HasValue;
        }

        protected override Instance createInstance()
        {
            return _instanceFactory();
        }

        public class Instance : ExecutorInstanceBase
        {
            private readonly IPermissionsRepository       _permissionsRepository;
            private readonly IPageManagementService       _pageManagement;
            private readonly PriraTor.WebApps.Authorization.IPermissionsService _permissionService;

            public Instance(
                IPermissionsRepository       permissionsRepository,
                IPageManagementService       pageManagement,
                PriraTor.WebApps.Authorization.IPermissionsService permissionService)
            {
                _permissionsRepository = permissionsRepository;
                _pageManagement        = pageManagement;
                _permissionService     = permissionService;
            }

            public override bool Authorize(IPrincipal principal, string resource, string operation)
            {
                if (!guard(resource, operation))
                {
                    return false;
                }

                var claimsPrincipal = principal as ClaimsPrincipal;
                if (claimsPrincipal == null)
                {
                    return false;
                }

                // The page check comes first, so a principal who cannot view the containing page
                // is denied even when the queue type grants the operation.
                if (!_permissionService.Authorize(claimsPrincipal, getPageResource(resource), "http://webapps.prirator.com/authorization/operations/indexing/page#view"))
                {
                    return false;
                }

                bool authorized;
                // Both a decision from the tester and a true verdict are required.
                return PermissionTester.Test(claimsPrincipal, getTypePermissions(resource, operation), out authorized, TestOptimism.Pessimistic) && authorized;
            }

            public override System.Collections.Generic.IEnumerable<UserSummary> Authorized(string resource, string operation)
            {
                var pageResource = getPageResource(resource);
                // The page viewers are materialized before being narrowed by the queue type's
                // permissions.
                var pageUsers = _permissionService.Authorized(pageResource, "http://webapps.prirator.com/authorization/operations/indexing/page#view").ToList();
                
                return FilterAuthorized(pageUsers, getTypePermissions(resource, operation));
            }

            private string getPageResource(string resource)
            {
                var queueTypeId = GetTypeId(resource);
                // Scans every managed page and takes the first indexing page whose queue types
                // include this id. A queue type listed on several pages is judged by the first one
                // found, and when no page contains it the resource is null.
                var page        = _pageManagement.GetPages().OfType<IIndexingPage>().FirstOrDefault(p => p.QueueTypes.Any(t => t.Id == queueTypeId));

                if (page != null)
                {
                    return PriraTor.WebApps.Authorization.Contracts.Pages.Indexing.IndexingResource.ForPage(page.Id);
                }

                return null;
            }

            private System.Collections.Generic.IEnumerable<PriraTor.WebApps.Authorization.Permission> getTypePermissions(string resource, string operation)
            {
                // The resource string is matched as given, and only permissions for the requested
                // operation are kept.
                return _permissionsRepository.ForResource(resource).Where(p => p.Operation == operation);
            }

            private bool guard(string resource, string operation)
            {
                return operation == "http://webapps.prirator.com/authorization/operations/indexing/queueType#view" ||
                       GetTypeId(resource).HasValue;
            }

            protected internal static Guid? GetTypeId(string resource)
            {
                var match  = Regex.Match(resource, @"http:\/\/webapps\.prirator\.com\/resource\/indexing\/queueType#(.+)$");
                // When the pattern does not match, group 1 is empty and TryParse fails, so such
                // resources give null. A matching suffix that is not a GUID, such as '#abc', also
                // gives null.
                var parsed = Guid.TryParse(match.Groups.Count == 2 ? match.Groups[1].Value : null, out var id);

                if (!parsed)
                {
                    return null;
                }

                return id;
            }
        }
    }
}
