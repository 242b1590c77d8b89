using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages
{
    /// <summary>
    /// Users and groups granted (or denied) a level on a page. Empty lists mean the page is open.
    /// </summary>
    public class PermissionModel
    {
        public List<AllowedUsers> AllowedUsers { get; set; } = new List<AllowedUsers>();

        public List<AllowedGroups> AllowedGroups { get; set; } = new List<AllowedGroups>();
    }

    public class AllowedUsers
    {
        public string UserName { get; set; }

        public PermissionLevel Permission { get; set; }
    }

    public class AllowedGroups
    {
        public string GroupName { get; set; }

        public PermissionLevel Permission { get; set; }
    }

    /// <summary>
    /// Ordered from least to most, so the highest of several grants is their maximum.
    /// </summary>
    public enum PermissionLevel
    {
        None,
        Quarantine,
        Deny,
        Read,
        View,
        Allow,
        FormEdit,
        Initiate,
        Create,
        Edit,
        Template,
        Manage,
        Admin,
        // The names the indexing pages' providers read.
        Denied = Deny,
        User = Allow,
        // The name the web scanning pages' permissions give a granted user or group.
        Regular = Allow,
        Manager = Manage,
        // The names the upload and barcode pages' permissions give a granted or refused entry.
        Owner = Admin,
        FullAccess = Admin,
        NoAccess = None
    }
}
