using System.Security.Principal;
using PriraTor.WebApps.Administration.Infrastructure.Pages;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages
{
    /// <summary>
    /// A page as stored in the settings. All of its properties are settable except PageType.
    /// </summary>
    public interface IAppPage : IExportable
    {
        string Id { get; set; }

        string Name { get; set; }

        string PageName { get; set; }

        string Description { get; set; }

        string UrlName { get; set; }

        string AuditLogFilePath { get; set; }

        PermissionModel Permissions { get; set; }

        PageType PageType { get; }

        int GlobalOrder { get; set; }

        bool Enabled { get; set; }

        bool MenuItemHidden { get; set; }

        bool UserCanAccess(IPrincipal user);

        Group Group { get; set; }
    }
}
