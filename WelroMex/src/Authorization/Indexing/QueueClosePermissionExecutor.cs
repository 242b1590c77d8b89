/*
 * Decides whether a principal may close an indexing queue, and which users could. Authorization
 * ignores stored permissions and tests the principal only against one grant, built in code, for
 * the administrator role. The list of authorized users starts from those the permissions service
 * lets view the queue's type, found through the indexing read model. That list is then narrowed by
 * the same administrator grant through FilterAuthorized.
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
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using WelroMex.Authorization.Testing;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.Authorization.Executors;

namespace WelroMex.Authorization.Indexing
{
    internal class QueueClosePermissionExecutor :
        AbstractPermissionExecutor<QueueClosePermissionExecutor.Instance>
    {
        /// <summary>
        /// Called by createInstance whenever an Instance is needed; its setup decides the
        /// Instance's lifetime.
        /// </summary>
        private readonly Func<Instance> _instanceFactory;

        public QueueClosePermissionExecutor(Func<Instance> instanceFactory)
        {
            _instanceFactory = instanceFactory;
        }

        public override bool Handles(string resource, string operation)
        {
            // A queue resource with a well-formed guid and the close operation are both required.
            return isResource(resource) && operation == IndexingOperations.Queue.Close;
        }

        private static bool isResource(string resource)
        {
            return Instance.GetQueueId(resource) != null;
        }

        protected override Instance createInstance()
        {
            return _instanceFactory();
        }

        public class Instance : ExecutorInstanceBase
        {
            private readonly IPermissionsService _permissionsService;
            private readonly IndexingReadContext _indexingContext;

            public Instance(IPermissionsService permissionsService, IndexingReadContext indexingContext)
            {
                _permissionsService = permissionsService;
                _indexingContext = indexingContext;
            }

            public override bool Authorize(IPrincipal principal, string resource, string operation)
            {
                if (!guard(resource, operation)) return false;

                var claimsPrincipal = principal as ClaimsPrincipal;
                if (claimsPrincipal == null) return false;

                // The permission set is built in code rather than read from storage, so the
                // decision rests only on that one administrator grant.
                var permissions = getAdminPermission(resource, operation);

                // Tested optimistically against the single grant; if Test reaches no decision, the
                // method falls through and denies.
                if (PermissionTester.Test(claimsPrincipal, permissions, out var authorized, TestOptimism.Optimistic))
                    return authorized;

                return false;
            }

            public override IEnumerable<UserSummary> Authorized(string resource, string operation)
            {
                // ToList fixes the candidate users before filtering; if the queue or its type id
                // is not found, a null resource is passed to the service.
                var queueUsers = _permissionsService.Authorized(
                    getQueueTypeResource(resource),
                    IndexingOperations.QueueType.View
                ).ToList();

                var permissions = getAdminPermission(resource, operation);

                return FilterAuthorized(queueUsers, permissions);
            }

            private IEnumerable<IPermission> getAdminPermission(string resource, string operation)
            {
                // An iterator yielding exactly one granting permission for the administrator role,
                // on the very resource and operation being checked.
                yield return Permission.Create(
                    new RoleAgent("http://ewa.prirator.com.au/security/roles/administrator"),
                    resource,
                    operation,
                    true
                );
            }

            private string getQueueTypeResource(string resource)
            {
                // The type pattern covers both a missing queue and a queue without a type id,
                // giving null in either case.
                return getQueue(GetQueueId(resource))?.TypeId is Guid queueTypeId
                    ? IndexingResource.ForQueueType(queueTypeId)
                    : null;
            }

            private QueueDto getQueue(Guid? queueId)
            {
                // Looks the queue up by key in the read context; a queue id that is not found
                // gives null to the caller.
                return _indexingContext.Queues.Find(queueId);
            }

            private bool guard(string resource, string operation)
            {
                // Same test as Handles: the close operation plus a resource that yields a guid
                // queue id.
                return operation == IndexingOperations.Queue.Close && GetQueueId(resource) != null;
            }

            protected internal static Guid? GetQueueId(string resource)
            {
                // Unanchored at the start; the fragment after 'queue#' must be non-empty and
                // extend to the end of the string.
                var matched = Regex.Match(resource,
                    @"http:\/\/webapps\.prirator\.com\/resource\/indexing\/queue#(.+)$");
                // TryParse rejects null and non-guid text, so '...queue#abc' yields null while a
                // well-formed guid fragment yields that guid.
                return Guid.TryParse(matched.Groups.Count == 2 ? matched.Groups[1].Value : null, out var value)
                    ? (Guid?) value
                    : null;
            }
        }
    }
}
