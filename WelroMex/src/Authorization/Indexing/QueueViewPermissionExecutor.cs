/*
 * Decides view access to indexing queues and lists who has it. Like the upload executor, it takes
 * only queue resources with the queue view operation and requires queue-type view through the
 * permissions service first. It then tests the principal optimistically. The second set of
 * permissions is not read from storage; it is built on the fly. The queue's type is found among
 * the indexing pages' queue types, and the cached application page settings supply the rest.
 * Personal queues grant their owner, shared queues use the permissions configured for that queue
 * type on its page, page managers are granted, and an administrator role grant is always added.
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
    using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Indexing;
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

    internal class QueueViewPermissionExecutor : AbstractPermissionExecutor<QueueViewPermissionExecutor.Instance>
    {
        private readonly Func<Instance> _instanceFactory;

        public QueueViewPermissionExecutor(Func<Instance> instanceFactory)
        {
            _instanceFactory = instanceFactory;
        }

        public override bool Handles(string resource, string operation)
        {
            // Handled only with the queue view operation and a resource carrying a queue GUID.
            return isResource(resource) && operation == "http://webapps.prirator.com/authorization/operations/indexing/queue#view";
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

            public Instance(IPermissionsService permissionsService, IndexingReadContext indexingContext, IPageManagementService pageManagement, SettingsManager settings)
            {
                _permissionsService = permissionsService;
                _indexingContext = indexingContext;
                _pageManagement = pageManagement;
                _settings = settings;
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

                // Viewing a queue first needs view access to its type; failing that denies before
                // any permissions are built.
                if (!_permissionsService.Authorize(claimsPrincipal, getQueueTypeResource(resource), "http://webapps.prirator.com/authorization/operations/indexing/queueType#view"))
                {
                    return false;
                }

                // The permissions come from an iterator, so the page and settings lookups run
                // while Test enumerates them, not here.
                var permissions = getQueueTypePermissions(resource, operation);
                if (PermissionTester.Test(claimsPrincipal, permissions, out var result, TestOptimism.Optimistic))
                {
                    return result;
                }
                return false;
            }

            public override IEnumerable<UserSummary> Authorized(string resource, string operation)
            {
                // Only users who may view the queue's type can be returned; FilterAuthorized then
                // narrows them by the generated permissions.
                var users = _permissionsService.Authorized(getQueueTypeResource(resource), "http://webapps.prirator.com/authorization/operations/indexing/queueType#view").ToList();
                var permissions = getQueueTypePermissions(resource, operation);
                return FilterAuthorized(users, permissions);
            }

            private IEnumerable<IPermission> getQueueTypePermissions(string resource, string operation)
            {
                var queue = getQueue(GetQueueId(resource));
                // Searches the queue types of every indexing page for the queue's type;
                // queue?.TypeId keeps a missing queue from throwing here.
                var queueType = _pageManagement.GetPages().OfType<IIndexingPage>()
                    .SelectMany(p => p.QueueTypes)
                    .FirstOrDefault(t => t.Id == queue?.TypeId);
                // A type that is neither personal nor shared, or no type at all, adds no
                // type-specific entries; the manager and administrator entries still follow.
                switch (queueType)
                {
                    case PersonalQueueType _:
                        // A personal queue grants only its owning user.
                        yield return getOwnPermission(resource, operation, queue);
                        break;
                    case SharedQueueType shared:
                        foreach (var permission in getSharedPermissions(resource, operation, queue, shared))
                        {
                            yield return permission;
                        }
                        break;
                }

                foreach (var permission in getManagerPermission(resource, operation, queueType))
                {
                    yield return permission;
                }

                // Appended unconditionally, so every generated list grants the administrator role
                // whatever came before.
                yield return Permission.Create(new RoleAgent("http://ewa.prirator.com.au/security/roles/administrator"), resource, operation, true);
            }

            private IEnumerable<IPermission> getSharedPermissions(
                string resource, string operation, QueueDto queue, SharedQueueType shared)
            {
                // Three lookups must all succeed: the indexing page that owns this shared type,
                // the cached RIAPage with the same Id, and that page's queue entry for the type. A
                // miss at any step returns no entries, leaving only the manager and administrator
                // grants.
                var page = _pageManagement.GetPages().OfType<IIndexingPage>()
                    .FirstOrDefault(
                        p => p.QueueTypes
                        .Any(t => t.Id == shared.Id));
                if (page is null)
                {
                    return Enumerable.Empty<IPermission>();
                }

                var appPage = _settings.Cached.AppPages.OfType<RIAPage>()
                    .FirstOrDefault(p => p.Id == page.Id);
                if (appPage is null)
                {
                    return Enumerable.Empty<IPermission>();
                }

                var queueType = appPage.Queues.FirstOrDefault(q => q.Id == shared.Id);
                if (queueType is null)
                {
                    return Enumerable.Empty<IPermission>();
                }

                var permissions = queueType.Permissions;
                // Queue types without permissions allow everyone
                if (!permissions.Any())
                {
                    return new[]
                    {
                            Permission.Create(new GlobalAgent(), resource, operation, true)
                        };
                }

                // Each stored entry keeps its own Allow flag, so a shared queue can carry denials
                // as well as grants.
                return permissions.Select(arg => mapPermission(arg, resource, operation));
            }

            private IPermission mapPermission(PriraTor.WebApps.Administration.Infrastructure.Models.Shared.Permission storedPermission, string resource, string operation)
            {
                IAgent agent = null;
                // A Type of user or role selects the agent kind; any other value leaves agent
                // null.
                switch (storedPermission.Type)
                {
                    case "user":
                        agent = new UserAgent(storedPermission.Agent);
                        break;
                    case "role":
                        agent = new RoleAgent(storedPermission.Agent);
                        break;
                }
                return Permission.Create(agent, resource, operation, storedPermission.Allow);
            }

            private IEnumerable<IPermission> getManagerPermission(string resource, string operation, IQueueType queueType)
            {
                // queueType?.Id lets a null type pass through this search without throwing.
                var page = _pageManagement.GetPages().OfType<IIndexingPage>()
                    .FirstOrDefault(
                        p => p.QueueTypes
                        .Any(t => t.Id == queueType?.Id));
                if (page is null)
                {
                    return Enumerable.Empty<IPermission>();
                }

                // Here the cached page is matched by its UrlName against the indexing page's Id,
                // not by its Id as in the shared lookup.
                var appPage = _settings.Cached.AppPages.OfType<RIAPage>()
                    .FirstOrDefault(p => p.UrlName == page.Id);
                if (appPage is null)
                {
                    return Enumerable.Empty<IPermission>();
                }

                // Only Manager-level entries become grants. Users become user agents by UserName
                // and groups become role agents by GroupName, flattened into one sequence with
                // users first.
                return new IEnumerable<Permission>[] {
                    appPage.Permissions.AllowedUsers.Where(u => u.Permission == PermissionLevel.Manager).Select(u =>
                     Permission.Create(new UserAgent(u.UserName), resource, operation, true)),
                    appPage.Permissions.AllowedGroups.Where(u => u.Permission == PermissionLevel.Manager).Select(g =>
                        Permission.Create(new RoleAgent(g.GroupName), resource, operation, true))
                }.SelectMany(permissions => permissions);
            }

            private static Permission getOwnPermission(string resource, string operation, QueueDto queue)
            {
                // The queue's name, lower-cased with the invariant culture, serves as the owner's
                // user id, so a queue named Indexer01 grants user indexer01.
                return Permission.Create(new UserAgent(queue.Name.ToLowerInvariant()), resource, operation, true);
            }

            private string getQueueTypeResource(string resource)
            {
                var queueId = GetQueueId(resource);
                var queueTypeId = getQueue(queueId)?.TypeId;
                return queueTypeId.HasValue ? IndexingResource.ForQueueType(queueTypeId.Value) :
                    null;
            }

            private QueueDto getQueue(Guid? queueId)
            {
                return _indexingContext.Queues.Find(queueId);
            }

            private bool guard(string resource, string operation)
            {
                // Passes when the operation is the page view operation or the resource carries a
                // queue GUID.
                return operation == "http://webapps.prirator.com/authorization/operations/indexing/page#view" || GetQueueId(resource).HasValue;
            }

            protected internal static Guid? GetQueueId(string resource)
            {
                var match = Regex.Match(resource, @"http:\/\/webapps\.prirator\.com\/resource\/indexing\/queue#(.+)$");
                // Takes the text after queue# to the end; only a valid GUID yields a value,
                // anything else gives null.
                return Guid.TryParse(match.Groups.Count == 2 ? match.Groups[1].Value : null, out var id) ? id : (Guid?)null;
            }
        }
    }
}
