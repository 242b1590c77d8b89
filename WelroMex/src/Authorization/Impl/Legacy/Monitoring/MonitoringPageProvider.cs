/*
 * Turns the view settings stored on a monitoring page into permission records for that page's
 * resource. The monitoring executor parses the page id from the resource, and the page is looked
 * up in the lazily loaded settings model. Its per-user and per-group entries become deny and grant
 * records on the page view operation. A page with no usable entries falls back to a grant for
 * everyone, and an administrator-role grant is appended. An unknown page yields no records at all,
 * not even the administrator grant.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Agents;
using WelroMex.Authorization.Monitoring;

namespace WelroMex.Authorization.Impl.Legacy.Monitoring
{
    internal class MonitoringPageProvider : ILegacyPermissionProvider
    {
        /// <summary>
        /// Lazy, so the settings model is only built on the first Get; ProvidesForResource never
        /// touches it.
        /// </summary>
        private readonly System.Lazy<SettingsModel> _settingsModel;

        public MonitoringPageProvider(System.Lazy<SettingsModel> settingsModel)
        {
            _settingsModel = settingsModel;
        }

        #region Implementation of ILegacyPermissionProvider

        /// <summary>
        /// Claims a resource only when it parses as a monitoring page resource; whether the page
        /// actually exists is checked later, in Get.
        /// </summary>
        public bool ProvidesForResource(string resource) => pageId(resource) != null;
        public IEnumerable<Permission> Get(string resource)
        {
            var id = pageId(resource);
            var page = _settingsModel.Value.AppPages.OfType<MTFPage>().FirstOrDefault(p => p.Id == id);

            if (page == null) return Enumerable.Empty<Permission>();

            // For example, one user marked View and one group marked None give a group deny
            // followed by a user grant. ToList lets the emptiness check below run without
            // re-running the queries.
            var permissions = getDeniedPermissions(page, resource).Concat(getUserPermissions(page, resource)).ToList();

            // When a page has no user or group entries, everyone may view it. Entries that are
            // neither View nor None count as no entry.
            if (!permissions.Any())
            {
                permissions = getDefaultPermissions(resource).ToList();
            }

            // For example, a page whose only entry is at some other level ends with the global
            // grant followed by this administrator grant.
            return permissions.Concat(getAdminPermissions(resource));
        }

        #endregion

        private static IEnumerable<Permission> getDefaultPermissions(string resource) => new List<Permission>
        {
            Permission.Create(new GlobalAgent(), resource, "http://webapps.prirator.com/authorization/operations/monitoring/page#view", true)
        };

        /// <summary>
        /// Users and groups the page marks as None (not granted), made into non-granting permissions.
        /// </summary>
        private IEnumerable<Permission> getDeniedPermissions(IAppPage page, string resource)
        {
            var deniedUsers = page.Permissions.AllowedUsers.Where(u => u.Permission == PermissionLevel.None)
               .Select(p => Permission.Create(new UserAgent(p.UserName), resource, "http://webapps.prirator.com/authorization/operations/monitoring/page#view",grant:false));

            var deniedUserRoles = page.Permissions.AllowedGroups.Where(u => u.Permission == PermissionLevel.None)
               .Select(p => Permission.Create(new RoleAgent(p.GroupName), resource, "http://webapps.prirator.com/authorization/operations/monitoring/page#view", grant:	false));

           return deniedUsers.Concat(deniedUserRoles);
        }

        /// <summary>
        /// Users and groups the page marks as View, made into granting permissions.
        /// </summary>
        private IEnumerable<Permission> getUserPermissions(IAppPage page, string resource)
        {
            var allowedUsers = page.Permissions.AllowedUsers.Where(u => u.Permission == PermissionLevel.View)
               .Select(p => Permission.Create(new UserAgent(p.UserName), resource, "http://webapps.prirator.com/authorization/operations/monitoring/page#view"));

            var allowedUserRoles = page.Permissions.AllowedGroups.Where(u => u.Permission == PermissionLevel.View)
               .Select(p => Permission.Create(new RoleAgent(p.GroupName), resource, "http://webapps.prirator.com/authorization/operations/monitoring/page#view"));

            return allowedUsers.Concat(allowedUserRoles);
        }

        private IEnumerable<Permission> getAdminPermissions(string resource) => new[]
        {
            Permission.Create(new RoleAgent("http://ewa.prirator.com.au/security/roles/administrator"), resource, "http://webapps.prirator.com/authorization/operations/monitoring/page#view")
        };

        /// <summary>
        /// Reuses the monitoring executor's regex so that this provider and the executor agree on
        /// which resources are monitoring pages.
        /// </summary>
        private static string pageId(string resource) => MonitoringPageViewPermissionExecutor.Instance.GetPageId(resource);
    }
}
