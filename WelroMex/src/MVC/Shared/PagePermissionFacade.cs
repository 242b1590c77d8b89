/*
 * Decides whether the current user may view a page. Disabled pages are refused first. Indexing,
 * forms, monitoring and quick-link pages are then checked through the permissions service with the
 * page's resource and a view operation. LegacyPage instances are checked against the permissions
 * stored on the wrapped page, and any other page type is refused.
 */
using System.Linq;
using System.Security.Principal;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Monitoring;
using PriraTor.WebApps.Administration.Pages.QuickLinks;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Authorization.Contracts.Pages.QuickLinks;

namespace WelroMex.MVC.Shared
{
    /// <summary>
    ///     Facade to simplify page permission checking with data stored in old and new permissions stores
    /// </summary>
    public class PagePermissionFacade
    {
        private readonly IPermissionsService _permissionService;
        private readonly IPrincipal _user;


        public PagePermissionFacade(IPermissionsService permissionService, IPrincipal user)
        {
            _permissionService = permissionService;
            _user = user;
        }


        /// <summary>
        /// Case order matters only if a page matches more than one type, since the first match
        /// decides.
        /// </summary>
        public bool CanView(IPage p)
        {
            // Checked before the type switch, so no permission lookup happens for a disabled page.
            if (!p.Enabled) return false;

            switch (p)
            {
                case IIndexingPage idx:
                    return _permissionService.Authorize(_user,
                        IndexingResource.ForPage(idx.Id),
                        "http://webapps.prirator.com/authorization/operations/indexing/page#view");
                case IFormsPage f:
                    return _permissionService.Authorize(_user,
                        FormsResource.ForPage(f.Id),
                        "http://webapps.prirator.com/authorization/operations/forms/page#view");
                case IMonitoringPage mtf:
                    return _permissionService.Authorize(_user,
                        MonitoringResource.ForPage(mtf.Id),
                        "http://webapps.prirator.com/authorization/operations/monitoring/page#view");
                case IQuickLinkPage ql:
                    return _permissionService.Authorize(_user,
                        QuickLinkResource.ForPage(ql.Id),
                        "http://webapps.prirator.com/authorization/operations/quickLinks/page#view");
                // Legacy pages skip the permissions service and rely on the rules stored with the
                // page.
                case LegacyPage legacy:
                    return canViewUnknown(legacy);
                default:
                    return false;
            }
        }

        #region Helpers

        /// <summary>
        /// Open by default: a page with no permissions object, or one listing no users and no
        /// groups, can be viewed by anyone. Otherwise the page's own UserCanAccess decides for the
        /// current user.
        /// </summary>
        private bool canViewUnknown(LegacyPage unknown)
        {
            return unknown.Page.Permissions != null &&
                   (unknown.Page.Permissions.AllowedUsers.Any() ||
                    unknown.Page.Permissions.AllowedGroups.Any())
                ? unknown.Page.UserCanAccess(_user)
                : true;
        }

        #endregion
    }
}
