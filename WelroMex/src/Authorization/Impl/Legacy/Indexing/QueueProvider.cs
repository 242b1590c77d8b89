/*
 * Answers permission lookups for indexing queue resources. The shared queue-view executor turns a
 * resource string into a queue id, and the queue is then looked up in the indexing read model. The
 * queue's type id selects the settings page whose queue list contains it. That page's upload users
 * and AllowUploads flag decide who may upload, while the administrator role is granted upload,
 * suspend and close.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Agents;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.Authorization.Indexing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelroMex.Authorization.Impl.Legacy.Indexing
{
    class QueueProvider : ILegacyPermissionProvider
    {
        /// <summary>
        /// Its Value is read only in Get, after a queue has been found, so a lookup that finds no
        /// queue never loads the settings.
        /// </summary>
        private readonly Lazy<SettingsModel> _settingsModel;
        private readonly IndexingReadContext _readModel;


        public QueueProvider(Lazy<SettingsModel> settingsModel, IndexingReadContext readModel)
        {
            _settingsModel = settingsModel;
            _readModel = readModel;
        }

        /// <summary>
        /// A resource is handled only when the executor can extract a queue id from it.
        /// </summary>
        public bool ProvidesForResource(string resource) 
            => queueId(resource) != null;

        public IEnumerable<Permission> Get(string resource)
        {
            var id = queueId(resource);
            // An unknown queue id yields no permissions rather than an error.
            var queue = _readModel.Queues.FirstOrDefault(q => q.Id == id);

            if (queue == null)
                return Enumerable.Empty<Permission>();

            // Pages are matched by the queue's type id, not its own id. When several RIA pages
            // list that type, the first one in AppPages wins.
            var page = _settingsModel.Value.AppPages.OfType<RIAPage>()
                .FirstOrDefault(p => p.Queues.Any(q => q.Id == queue.TypeId));

            if (page == null)
                return Enumerable.Empty<Permission>();

            // The permissions are materialized so that the check below and the caller do not run
            // the iterator twice.
            var permissions = getPermissions(page, resource).ToList();

            return permissions.Any() ? permissions : getDefaultPermissions(page, resource);
        }

        static IEnumerable<Permission> getDefaultPermissions(RIAPage page, string resource)
        {
            yield return Permission.Create(
                new RoleAgent("http://ewa.prirator.com.au/security/roles/administrator"),
                resource,
                "http://webapps.prirator.com/authorization/operations/indexing/queue#upload",
                true);

            yield return Permission.Create(
                new GlobalAgent(), 
                resource, 
                "http://webapps.prirator.com/authorization/operations/indexing/queue#upload", 
                page.AllowUploads);
        }


        IEnumerable<Permission> getPermissions(RIAPage page, string resource)
        {
            foreach (var uploadUser in page.UploadUsers)
            {
                // Entries whose Type is neither "user" nor "role" are skipped and produce no
                // permission.
                switch (uploadUser.Type)
                {
                    case "user":
                        // AllowUploads acts as a master switch. When it is false, even an entry
                        // with Allow set to true yields a denied permission; when it is true, the
                        // entry's own Allow value is used.
                        yield return Permission.Create(
                            new UserAgent(uploadUser.Agent),
                            resource,
                            "http://webapps.prirator.com/authorization/operations/indexing/queue#upload",
                            page.AllowUploads ? uploadUser.Allow : false);
                        break;

                    case "role":
                        yield return Permission.Create(
                            new RoleAgent(uploadUser.Agent),
                            resource,
                            "http://webapps.prirator.com/authorization/operations/indexing/queue#upload",
                            page.AllowUploads ? uploadUser.Allow : false);
                        break;
                }
            }

            // Administrators may always upload, whatever the page flags say.
            yield return Permission.Create(
                new RoleAgent("http://ewa.prirator.com.au/security/roles/administrator"),
                resource,
                "http://webapps.prirator.com/authorization/operations/indexing/queue#upload",
                true);

            // With no listed upload users, everyone may upload when AllowUploads is on.
            if (!page.UploadUsers.Any())
                yield return Permission.Create(
                        new GlobalAgent(),
                        resource,
                        "http://webapps.prirator.com/authorization/operations/indexing/queue#upload",
                        page.AllowUploads);

            // Suspend and close are granted only to the administrator role; no other agent
            // receives these operations here.
            yield return Permission.Create(
                new RoleAgent("http://ewa.prirator.com.au/security/roles/administrator"),
                resource,
                IndexingOperations.Queue.Suspend,
                true);

            yield return Permission.Create(
                new RoleAgent("http://ewa.prirator.com.au/security/roles/administrator"),
                resource,
                IndexingOperations.Queue.Close,
                true);
        }

        /// <summary>
        /// Null means the resource string is not a queue resource.
        /// </summary>
        static Guid? queueId(string resource)
            => QueueViewPermissionExecutor.Instance.GetQueueId(resource);
    }
}
