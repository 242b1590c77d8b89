/*
 * Base type for configured app pages stored with XmlSerializer, holding the naming, ordering, menu
 * and permission data that every page shares. Id and Name are unstored aliases over UrlName and
 * PageName, so the underlying properties carry the saved values. UserCanAccess decides whether a
 * principal may open the page by checks in a fixed order: open permissions, one specific
 * authentication type, the administrator role, then a user or group match.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Xml.Serialization;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.BarcodeCoversheet;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.CustomBarcode;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.QuickLinks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Upload;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Authentication;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages
{
    /// <summary>
    /// Every concrete page type must be listed so XmlSerializer can store pages held as AppPage.
    /// </summary>
    [XmlInclude(typeof(BCGPage))]
    [XmlInclude(typeof(FUAPage))]
    [XmlInclude(typeof(RIAPage))]
    [XmlInclude(typeof(FAAPage))]
    [XmlInclude(typeof(CBGPage))]
    [XmlInclude(typeof(MTFPage))]
    [XmlInclude(typeof(DFAPage))]
    [XmlInclude(typeof(WSAPage))]
    [XmlInclude(typeof(QLAPage))]
    public abstract class AppPage : IAppPage
    {
        protected AppPage()
        {
            // An unset order gets int.MaxValue, the largest int, so no page can have a higher
            // order; Enabled starts true, so a page stays on unless the stored XML sets it to
            // false.
            GlobalOrder = int.MaxValue;
            Enabled = true;
        }

        public bool Enabled { get; set; }

        /// <summary>
        /// Alias of UrlName, ignored by XmlSerializer so the value is stored once.
        /// </summary>
        [XmlIgnore]
        public string Id
        {
            get { return UrlName; }
            set { UrlName = value; }
        }

        [XmlIgnore]
        public string Name
        {
            get { return PageName; }
            set { PageName = value; }
        }

        /// <summary>
        /// XmlSerializer does not write this, so after loading it stays null until code sets it.
        /// </summary>
        [XmlIgnore]
        public Group Group { get; set; }

        [Required]
        public string PageName { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// RequiredAttribute rejects empty strings by default, so together with the pattern the
        /// name must be non-empty and contain no whitespace; "my-page" passes, "my page" fails.
        /// </summary>
        [Required]
        [RegularExpression("^\\S*$", ErrorMessage = "No spaces allowed.")]
        public virtual string UrlName { get; set; }
        public string AuditLogFilePath { get; set; }
        public virtual PermissionModel Permissions { get; set; }
        public bool MenuItemHidden { get; set; }

        public bool UserCanAccess(IPrincipal user)
        {
            // No permissions, or no allowed users and no allowed groups, means everyone may open
            // the page.
            if (Permissions == null || (!Permissions.AllowedUsers.Any() && !Permissions.AllowedGroups.Any()))
                return true;

            // A principal with exactly this authentication type is let in without any user or
            // group check.
            if (user.Identity.AuthenticationType == "http://ewa.prirator.com.au/security/authenticationTypes/none")
                return true;

            // Administrators bypass the allowed user and group lists.
            if (user.IsInRole(Constants.ClaimTypes.Roles.Administrator))
                return true;

            // Users match on user id, falling back to user name; groups match by role name.
            var userId = (user.Identity as ClaimsIdentity)?.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? user.Identity.Name;
            // For example, with allowed user "u1" and group "G", a principal whose NameIdentifier
            // is "u1" passes; otherwise it passes only if IsInRole("G") is true.
            return Permissions.AllowedUsers.Any(allowed => allowed.UserName == userId)
                   || Permissions.AllowedGroups.Any(group => user.IsInRole(group.GroupName));
        }

        /// <summary>
        /// Not stored; the protected setter means only the page class and its subclasses can assign
        /// it.
        /// </summary>
        [XmlIgnore]
        public PageType PageType { get; protected set; }
        public int GlobalOrder { get; set; }
    }
}
