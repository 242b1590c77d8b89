/*
 * The abstract base for every configurable app page. It holds the name, URL name, description,
 * audit log path, permissions, enabled flag and ordering shared by all page kinds. Derived classes
 * set PageType in their constructors. Id and Name are unserialized aliases for UrlName and
 * PageName, so XML stores each value only once. UserCanAccess decides access from the permissions
 * and the caller's identity.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Principal;
using System.Xml.Serialization;
using WelroMex.Models.Shared;
using WelroMex.New_Core.Interfaces.Internal;
using WelroMex.New_Core.Types;
using Microsoft.AspNet.Identity;

namespace WelroMex.Models.Settings.AppPages
{
    /// <summary>
    /// XmlSerializer needs each concrete subclass listed here before it can write or read an
    /// AppPage-typed value of that subclass.
    /// </summary>
    [XmlInclude(typeof(BCGPage))]
    [XmlInclude(typeof(FUAPage))]
    [XmlInclude(typeof(FAAPage))]
    [XmlInclude(typeof(RIAPage))]
    [XmlInclude(typeof(CBGPage))]
    [XmlInclude(typeof(MTFPage))]
    [XmlInclude(typeof(DFAPage))]
    [XmlInclude(typeof(WSAPage))]
    public abstract class AppPage : IAppPage
    {
        protected AppPage()
        {
            // A page with no stored order gets the largest int, so any page given an explicit
            // GlobalOrder has a smaller value.
            GlobalOrder = int.MaxValue;
            Enabled = true;
        }


        public bool Enabled { get; set; }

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

        [XmlIgnore]
        public AppPageGroup Group { get; set; }

        [Required]
        public string PageName { get; set; }
        public string Description { get; set; }

        [Required]
        [RegularExpression("^\\S*$", ErrorMessage = "No spaces allowed.")]
        public virtual string UrlName { get; set; }
        public string AuditLogFilePath { get; set; }
        public virtual PermissionModel Permissions { get; set; }
        /// <summary>
        /// Grants access in four steps, in order: when no user or group restrictions exist, when
        /// the identity uses the fixed no-authentication type, when the user has the administrator
        /// role, and otherwise only when a listed user or group matches.
        /// </summary>
        public bool UserCanAccess(IPrincipal user)
        {
            if (Permissions == null || (!Permissions.AllowedUsers.Any() && !Permissions.AllowedGroups.Any()))
                return true; //allow all

            if (user.Identity.AuthenticationType == "http://ewa.prirator.com.au/security/authenticationTypes/none")
                return true;

            if (user.IsInRole("http://ewa.prirator.com.au/security/roles/administrator"))
                return true; //allow admins

            // The user is matched on their user id, falling back to their user name when the id is
            // null. Groups match when the principal is in the role of that name.
            return
                Permissions.AllowedUsers.Any(
                    allowed => allowed.UserName == (user.Identity.GetUserId() ?? user.Identity.GetUserName()))
                || Permissions.AllowedGroups.Any(group => user.IsInRole(group.GroupName));
        }

        [XmlIgnore]
        public PageType PageType { get; protected set; }
        public int GlobalOrder { get; set; }
    }
}
