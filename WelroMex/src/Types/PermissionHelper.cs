/*
 * Works out a user's permission level on an app page from the page's group and user permission
 * lists. The checks run in order. An administrator role gives Admin outright. A page without
 * permission entries falls back to DefaultPagePermission, which is Edit unless the constructor is
 * given another level. Otherwise the higher of the best matching group grant and the user's own
 * grant is returned. PermissionsExist decides whether the lists are consulted at all.
 */
using System.Linq;
using System.Security.Principal;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using Microsoft.AspNet.Identity;

namespace WelroMex.Types
{
    public class PermissionHelper
    {
        private const PermissionLevel DefaultPermission = PermissionLevel.Edit;

        public PermissionHelper(
            PermissionLevel defaultPagePermission = DefaultPermission)
        {
            this.DefaultPagePermission = defaultPagePermission;
        }

        public PermissionLevel DefaultPagePermission { get; }

        /// <summary>
        /// Function to retrieve the highest permission level for the user per AppPage
        /// </summary>
        /// <param name="pageBase">The App page to be evaluated</param>
        /// <param name="user">The user to be evaluated against the Group and User Permission Exceptions</param>
        /// <returns>The highest permission level related to the user for the App Page</returns>
        public PermissionLevel PermissionForPage(AppPage pageBase, IPrincipal user)
        {
            // Checked before the page's lists, so an administrator gets Admin even where the lists
            // would grant less or nothing.
            if (user.IsInRole("http://ewa.prirator.com.au/security/roles/administrator"))
            {
                return PermissionLevel.Admin;
            }

            // A null Permissions, either list being null, or both lists being empty all mean the
            // default level applies.
            if (!this.PermissionsExist(pageBase))
            {
                return DefaultPagePermission;
            }

            var groupPermission = PermissionLevel.None;

            // Among the groups the user belongs to, the level with the highest enum value counts;
            // with no matching group it stays None. For example, matching groups granting View and
            // Edit give Edit if Edit has the higher value.
            if (pageBase.Permissions.AllowedGroups.Any())
            {
                var allowedGroups = pageBase.Permissions.AllowedGroups.Where(gr => user.IsInRole(gr.GroupName)).ToArray();
                groupPermission = allowedGroups.Any() ? allowedGroups.Select(gr => gr.Permission).Max() : PermissionLevel.None;
            }

            // The user entry is found by comparing UserName with the identity's GetUserId, and
            // only the first match is used.
            var allowedUser = pageBase.Permissions.AllowedUsers.FirstOrDefault(users => users.UserName == user.Identity.GetUserId());

            // The user's own grant wins only when it is strictly above the group result. With
            // group Edit and user View, Edit is returned; with group None and user View, View is
            // returned. A user on neither list gets None, even though the page's default level is
            // not None.
            if (allowedUser == null || allowedUser.Permission <= groupPermission)
            {
                return groupPermission;
            }

            return allowedUser.Permission;
        }

        private bool PermissionsExist(AppPage pageBase)
        {
            var pagePermission = pageBase.Permissions;

            if (pagePermission == null)
            {
                return false;
            }

            // Both lists must be non-null, and at least one must have entries, for the page's
            // permissions to apply.
            if (pagePermission.AllowedUsers == null || pagePermission.AllowedGroups == null ||
                (!pagePermission.AllowedUsers.Any() && !pagePermission.AllowedGroups.Any()))
            {
                return false;
            }

            return true;
        }
    }
}
