/*
 * Defines the shared shape of an app page: identity and names, URL name, audit log path,
 * permissions, page type, global order, enabled flag and group. It extends IExportable, and
 * UserCanAccess decides access for a given principal. PageType has only a getter, so it cannot be
 * set through this interface.
 */
using System.Security.Principal;
using WelroMex.Models.Shared;
using WelroMex.New_Core.Interfaces.Internal;
using WelroMex.New_Core.Types;
using Newtonsoft.Json.Serialization;


namespace WelroMex.Models.Settings.AppPages
{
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

        bool UserCanAccess(IPrincipal user);

        AppPageGroup Group { get; set; }
    }
}
