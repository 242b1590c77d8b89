/*
 * Produces permission entries for an indexing queue type named by a resource string. The queue
 * type executor parses the resource to a Guid. The matching queue is searched across the queues of
 * every RIA page in the lazily loaded settings. Its shared permission records become view grants
 * or denials for users and roles. When no record yields an entry, everyone is granted view, and
 * administrator view and create grants are always appended for a found queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Indexing;
using PriraTor.WebApps.Authorization.Agents;
using WelroMex.Authorization.Indexing;
using Permission = PriraTor.WebApps.Authorization.Permission;
using SharedPermission = PriraTor.WebApps.Administration.Infrastructure.Models.Shared.Permission;

namespace WelroMex.Authorization.Impl.Legacy.Indexing
{
    internal class QueueTypeProvider : ILegacyPermissionProvider
    {
        private const string AdministratorRole = "http://ewa.prirator.com.au/security/roles/administrator";
        private const string ViewOperation = "http://webapps.prirator.com/authorization/operations/indexing/queueType#view";
        private const string CreateOperation = "http://webapps.prirator.com/authorization/operations/indexing/queueType#create";

        private readonly Lazy<SettingsModel> _settingsModel;

        public QueueTypeProvider(Lazy<SettingsModel> settingsModel)
        {
            _settingsModel = settingsModel;
        }

        public bool ProvidesForResource(string resource)
        {
            // Only a resource that parses to a queue type id is claimed; whether the queue exists
            // is checked later in Get.
            return queueTypeId(resource).HasValue;
        }

        public IEnumerable<Permission> Get(string resource)
        {
            Guid? id = queueTypeId(resource);
            // Takes the first queue with this id across all RIA pages, without checking whether
            // the page that owns it is enabled.
            QueueBase queue = _settingsModel.Value.AppPages
                .OfType<RIAPage>()
                .SelectMany(p => p.Queues)
                .FirstOrDefault(q => q.Id == id);

            if (queue == null)
            {
                return Enumerable.Empty<Permission>();
            }

            // ToList runs the lazy iterator once, so Any and the later concatenation see the same
            // entries.
            List<Permission> permissions = getPermissions(queue, resource).ToList();
            if (!permissions.Any())
            {
                // Reached when the queue has no records, or only records whose Type is neither
                // user nor role.
                permissions = getDefaultPermissions(resource).ToList();
            }

            return permissions.Concat(getAdminPermissions(resource));
        }

        private static IEnumerable<Permission> getDefaultPermissions(string resource)
        {
            return new List<Permission>
            {
                Permission.Create(new GlobalAgent(), resource, ViewOperation, true)
            };
        }

        private IEnumerable<Permission> getPermissions(QueueBase queue, string resource)
        {
            foreach (SharedPermission permission in queue.Permissions)
            {
                // Matching uses the exact, case-sensitive strings, and any other type is skipped
                // without an entry; every entry covers the view operation only, with its flag
                // copied from Allow.
                switch (permission.Type)
                {
                    case "user":
                        yield return Permission.Create(new UserAgent(permission.Agent), resource, ViewOperation, permission.Allow);
                        break;
                    case "role":
                        yield return Permission.Create(new RoleAgent(permission.Agent), resource, ViewOperation, permission.Allow);
                        break;
                }
            }
        }

        private static Guid? queueTypeId(string resource)
        {
            return QueueTypePermissionExecutor.Instance.GetTypeId(resource);
        }

        private IEnumerable<Permission> getAdminPermissions(string resource)
        {
            // Create is granted only here, and only to the administrator role.
            return new[]
            {
                Permission.Create(new RoleAgent(AdministratorRole), resource, ViewOperation, true),
                Permission.Create(new RoleAgent(AdministratorRole), resource, CreateOperation, true)
            };
        }
    }
}
