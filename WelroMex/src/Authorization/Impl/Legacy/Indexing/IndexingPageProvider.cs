/*
 * Turns the legacy settings of an indexing page into permission entries for a resource string. The
 * shared view executor maps the resource to a page id. That page is looked up in the lazily loaded
 * settings model. Its per-user and per-group levels (Denied, User, Manager) become view, overview,
 * search and delete grants or denials for user, role or global agents. A fixed set of
 * administrator-role grants is appended to the result for every enabled page. The settings are
 * loaded only when Get runs, never in ProvidesForResource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Authorization.Agents;
using WelroMex.Authorization.Indexing;
using Permission = PriraTor.WebApps.Authorization.Permission;

namespace WelroMex.Authorization.Impl.Legacy.Indexing
{
    internal class IndexingPageProvider : ILegacyPermissionProvider
    {
        /// <summary>
        /// Role that getAdminPermissions grants every operation to, including Manage, which no
        /// other path in this class grants.
        /// </summary>
        private const string AdministratorRole = "http://ewa.prirator.com.au/security/roles/administrator";
        private const string OverviewOperation = "http://webapps.prirator.com/authorization/operations/indexing/page#overview";
        private const string SearchOperation = "http://webapps.prirator.com/authorization/operations/indexing/page#search";
        private const string ViewOperation = "http://webapps.prirator.com/authorization/operations/indexing/page#view";
        private const string ManageOperation = "http://webapps.prirator.com/authorization/operations/indexing/page#manage";
        private const string DeleteOperation = "http://webapps.prirator.com/authorization/operations/indexing/page/action#delete";

        /// <summary>
        /// Read through Value only in Get, so ProvidesForResource never causes the settings to
        /// load.
        /// </summary>
        private readonly Lazy<SettingsModel> _settingsModel;

        public IndexingPageProvider(Lazy<SettingsModel> settingsModel)
        {
            _settingsModel = settingsModel;
        }

        public bool ProvidesForResource(string resource)
        {
            // A resource belongs to this provider exactly when the executor can extract a page id
            // from it; whether such a page exists is checked only in Get.
            return pageId(resource) != null;
        }

        public IEnumerable<Permission> Get(string resource)
        {
            string id = pageId(resource);
            // Only RIAPage entries are searched; an id that matches no page, or matches a page of
            // another type, falls to the empty result below.
            RIAPage page = _settingsModel.Value.AppPages.OfType<RIAPage>().FirstOrDefault(p => p.Id == id);
            if (page == null)
            {
                return Enumerable.Empty<Permission>();
            }

            if (!page.Enabled)
            {
                // A disabled page yields only this global view denial, and no administrator grants
                // are appended, so administrators get no other entry for it from this provider.
                return new[] { Permission.Create(new GlobalAgent(), resource, ViewOperation, false) };
            }

            // Entries are concatenated in this order: denials, then User-level grants, then
            // Manager-level grants; the administrator grants are added after all of them.
            List<Permission> permissions = getDeniedPermissions(page, resource)
                .Concat(getUserPermissions(page, resource))
                .Concat(getManagerPermissions(page, resource))
                .ToList();

            if (!permissions.Any())
            {
                permissions = getDefaultPermissions(page, resource).ToList();
            }

            return permissions.Concat(getAdminPermissions(resource));
        }

        /// <summary>
        /// Global view grant, plus a global delete entry whose flag follows DeleteAllowUsers.
        /// </summary>
        private static IEnumerable<Permission> getDefaultPermissions(RIAPage page, string resource)
        {
            return new List<Permission>
            {
                Permission.Create(new GlobalAgent(), resource, ViewOperation, true),
                Permission.Create(new GlobalAgent(), resource, DeleteOperation, page.DeleteAllowUsers)
            };
        }

        private IEnumerable<Permission> getDeniedPermissions(IAppPage page, string resource)
        {
            // Each denied user or group gets one view entry with the flag false; no other
            // operation is denied for them explicitly.
            IEnumerable<Permission> userPermissions = page.Permissions.AllowedUsers
                .Where(u => u.Permission == PermissionLevel.Denied)
                .Select(p => Permission.Create(new UserAgent(p.UserName), resource, ViewOperation, false));

            IEnumerable<Permission> groupPermissions = page.Permissions.AllowedGroups
                .Where(u => u.Permission == PermissionLevel.Denied)
                .Select(p => Permission.Create(new RoleAgent(p.GroupName), resource, ViewOperation, false));

            return userPermissions.Concat(groupPermissions);
        }

        /// <summary>
        /// Each User-level user or group yields a view grant and a delete entry governed by
        /// DeleteAllowUsers, so two users and one group give six entries.
        /// </summary>
        private IEnumerable<Permission> getUserPermissions(RIAPage page, string resource)
        {
            IEnumerable<Permission> userPermissions = page.Permissions.AllowedUsers
                .Where(u => u.Permission == PermissionLevel.User)
                .Select(p => new[]
                {
                    Permission.Create(new UserAgent(p.UserName), resource, ViewOperation, true),
                    Permission.Create(new UserAgent(p.UserName), resource, DeleteOperation, page.DeleteAllowUsers)
                })
                .SelectMany(m => m);

            IEnumerable<Permission> groupPermissions = page.Permissions.AllowedGroups
                .Where(u => u.Permission == PermissionLevel.User)
                .Select(p => new[]
                {
                    Permission.Create(new RoleAgent(p.GroupName), resource, ViewOperation, true),
                    Permission.Create(new RoleAgent(p.GroupName), resource, DeleteOperation, page.DeleteAllowUsers)
                })
                .SelectMany(m => m);

            List<Permission> permissions = userPermissions.Concat(groupPermissions).ToList();
            // With no User-level entries the result falls back to the global view and delete pair,
            // even when Denied or Manager entries exist; a page with only managers therefore still
            // grants view to everyone.
            if (permissions.Any())
            {
                return permissions;
            }

            return new[]
            {
                Permission.Create(new GlobalAgent(), resource, ViewOperation, true),
                Permission.Create(new GlobalAgent(), resource, DeleteOperation, page.DeleteAllowUsers)
            };
        }

        /// <summary>
        /// Each Manager-level user or group yields four entries: overview, search and view granted,
        /// and delete governed by DeleteAllowManagers rather than DeleteAllowUsers; Manage is not
        /// among them.
        /// </summary>
        private IEnumerable<Permission> getManagerPermissions(RIAPage page, string resource)
        {
            IEnumerable<Permission> userPermissions = page.Permissions.AllowedUsers
                .Where(u => u.Permission == PermissionLevel.Manager)
                .Select(p => new[]
                {
                    Permission.Create(new UserAgent(p.UserName), resource, OverviewOperation, true),
                    Permission.Create(new UserAgent(p.UserName), resource, SearchOperation, true),
                    Permission.Create(new UserAgent(p.UserName), resource, ViewOperation, true),
                    Permission.Create(new UserAgent(p.UserName), resource, DeleteOperation, page.DeleteAllowManagers)
                })
                .SelectMany(m => m);

            IEnumerable<Permission> groupPermissions = page.Permissions.AllowedGroups
                .Where(u => u.Permission == PermissionLevel.Manager)
                .Select(p => new[]
                {
                    Permission.Create(new RoleAgent(p.GroupName), resource, OverviewOperation, true),
                    Permission.Create(new RoleAgent(p.GroupName), resource, SearchOperation, true),
                    Permission.Create(new RoleAgent(p.GroupName), resource, ViewOperation, true),
                    Permission.Create(new RoleAgent(p.GroupName), resource, DeleteOperation, page.DeleteAllowManagers)
                })
                .SelectMany(m => m);

            return userPermissions.Concat(groupPermissions);
        }

        private IEnumerable<Permission> getAdminPermissions(string resource)
        {
            // The administrator role gets all five operations granted unconditionally, whatever
            // the page's delete flags are.
            return new[]
            {
                Permission.Create(new RoleAgent(AdministratorRole), resource, OverviewOperation, true),
                Permission.Create(new RoleAgent(AdministratorRole), resource, SearchOperation, true),
                Permission.Create(new RoleAgent(AdministratorRole), resource, ViewOperation, true),
                Permission.Create(new RoleAgent(AdministratorRole), resource, ManageOperation, true),
                Permission.Create(new RoleAgent(AdministratorRole), resource, DeleteOperation, true)
            };
        }

        private static string pageId(string resource)
        {
            // Returns null for resources that are not indexing page identifiers, and
            // ProvidesForResource relies on that null.
            return IndexingPageViewPermissionExecutor.Instance.GetPageId(resource);
        }
    }
}
