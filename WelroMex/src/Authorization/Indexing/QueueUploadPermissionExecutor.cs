/*
 * Decides upload access to indexing queues and lists who has it. A request is taken only when the
 * resource ends in a queue GUID and the operation is the queue upload operation; a factory-made
 * Instance does the work. Authorization runs in two stages. First the queue is loaded from the
 * indexing read model to find its type, and the principal must pass the queue-type view check
 * through the permissions service. Only then is the principal tested optimistically against the
 * upload permissions stored for the queue resource. Listing authorized users follows the same
 * order: it starts from the queue-type viewers and narrows them by the upload permissions.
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
    using PriraTor.WebApps.Administration.Pages;
    using PriraTor.WebApps.Administration.Pages.Indexing;
    using PriraTor.WebApps.Authentication;
    using PriraTor.WebApps.Authorization;
    using PriraTor.WebApps.Authorization.Agents;
    using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
    using PriraTor.WebApps.Indexing.ReadModel;
    using WelroMex.Administration;
    using WelroMex.Authorization.Executors;
    using WelroMex.Authorization.Testing;
    using AppPage = PriraTor.WebApps.Administration.Infrastructure.Models.Pages.AppPage;

    internal class QueueUploadPermissionExecutor : AbstractPermissionExecutor<QueueUploadPermissionExecutor.Instance>
    {
        private readonly Func<Instance> _instanceFactory;

        public QueueUploadPermissionExecutor(Func<Instance> instanceFactory)
        {
            _instanceFactory = instanceFactory;
        }

        public override bool Handles(string resource, string operation)
        {
            // A resource whose suffix is not a GUID fails isResource, so it is never handled even
            // with the right operation.
            return isResource(resource) && operation == "http://webapps.prirator.com/authorization/operations/indexing/queue#upload";
        }

        private static bool isResource(string resource)
        {
            return Instance.GetQueueId(resource).HasValue;
        }

        protected override Instance createInstance()
        {
            return _instanceFactory();
        }

        public class Instance : ExecutorInstanceBase
        {
            private readonly IPermissionsService _permissionsService;
            private readonly IndexingReadContext _indexingContext;
            private readonly IPageManagementService _pageManagement;
            private readonly SettingsManager _settings;
            private readonly IPermissionsRepository _permissionsRepository;

            public Instance(IPermissionsService permissionsService, IndexingReadContext indexingContext, IPageManagementService pageManagement, SettingsManager settings, IPermissionsRepository permissionsRepository)
            {
                _permissionsService = permissionsService;
                _indexingContext = indexingContext;
                _pageManagement = pageManagement;
                _settings = settings;
                _permissionsRepository = permissionsRepository;
            }

            public override bool Authorize(IPrincipal principal, string resource, string operation)
            {
                if (!guard(resource, operation))
                {
                    return false;
                }
                var claimsPrincipal = principal as ClaimsPrincipal;
                if (claimsPrincipal is null)
                {
                    return false;
                }

                // Upload needs view access to the queue's type first; failing that denies without
                // reading any upload permissions.
                if (!_permissionsService.Authorize(claimsPrincipal, getQueueTypeResource(resource), "http://webapps.prirator.com/authorization/operations/indexing/queueType#view"))
                {
                    return false;
                }

                var permissions = getUploadPermissions(resource, operation);
                // Testing here is optimistic. When Test returns false the outcome is still a
                // denial below.
                if (PermissionTester.Test(claimsPrincipal, permissions, out var result, TestOptimism.Optimistic))
                {
                    return result;
                }
                return false;
            }

            private IEnumerable<IPermission> getUploadPermissions(string resource, string operation)
            {
                // Matches on the exact queue resource string and keeps entries for the requested
                // operation only.
                return _permissionsRepository.ForResource(resource).Where(r => r.Operation == operation);
            }

            public override IEnumerable<UserSummary> Authorized(string resource, string operation)
            {
                // ToList fixes the queue-type viewers first; FilterAuthorized from the base class
                // then narrows them by the queue's upload permissions.
                var users = _permissionsService.Authorized(getQueueTypeResource(resource), "http://webapps.prirator.com/authorization/operations/indexing/queueType#view").ToList();
                var permissions = getUploadPermissions(resource, operation);
                return FilterAuthorized(users, permissions);
            }

            private string getQueueTypeResource(string resource)
            {
                // Maps queue id to type id in two steps. An unparsable id or unknown queue gives a
                // null type id, and that null is passed on as the resource for the type check.
                var queueId = GetQueueId(resource);
                var queueTypeId = getQueue(queueId)?.TypeId;
                return queueTypeId.HasValue ? IndexingResource.ForQueueType(queueTypeId.Value) : null;
            }

            private QueueDto getQueue(Guid? queueId)
            {
                // Looks the queue up by primary key in the read model.
                return _indexingContext.Queues.Find(queueId);
            }

            private bool guard(string resource, string operation)
            {
                return operation == "http://webapps.prirator.com/authorization/operations/indexing/queue#upload" || GetQueueId(resource).HasValue;
            }

            protected internal static Guid? GetQueueId(string resource)
            {
                var match = Regex.Match(resource, @"http:\/\/webapps\.prirator\.com\/resource\/indexing\/queue#(.+)$");
                // Guid.TryParse rejects null as well as malformed text, so a suffix such as abc
                // yields null instead of throwing.
                return Guid.TryParse(match.Groups.Count == 2 ? match.Groups[1].Value : null, out var id) ? id : (Guid?)null;
            }
        }
    }
}
