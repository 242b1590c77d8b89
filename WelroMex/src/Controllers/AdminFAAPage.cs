/*
 * Builds an editable model of an FAAPage's settings for the admin editor. The internal constructor
 * copies the page's directories, notification settings, button labels and flags into flat settable
 * properties, and the public parameterless one leaves them all at defaults. The notification day
 * counts are held as text, and the page's destination pages are reduced to RouteDestinationModel
 * pairs of UrlName and PageName. Members such as AvailableFields, Name, Description, Permissions
 * and AuditLogFilePath are not declared here, so they are inherited from
 * FieldedPageEditorModelBase or its bases.
 */
using System.Collections.Generic;
using System.Linq;
using WelroMex.Models.Administration;
using WelroMex.Models.Settings.AppPages;

namespace WelroMex.Controllers
{
    public class AdminFAAPageModel : FieldedPageEditorModelBase<FAAPage>
    {
        /// <summary>
        /// Leaves every property at its default, so an instance can be created without a page and
        /// filled in through the public setters.
        /// </summary>
        public AdminFAAPageModel()
        {
        }

        /// <summary>
        /// Copies each setting from the given page at construction time; later changes to the page
        /// are not reflected in this model.
        /// </summary>
        internal AdminFAAPageModel(FAAPage page)
        {
            PendingDirectory = page.PendingDirectory;
            ApprovedDirectory = page.ApprovedDirectory;
            RejectedDirectory = page.RejectedDirectory;
            RejectedEmailAddress = page.RejectedEmailAddress;

            KeepFileNameOnOutput = page.KeepFileNameOnOutput;
            EnforceFolderSecurity = page.EnforceFolderSecurity;
            AutoOpenNextFile = page.AutoOpenNextFile;

            // The day count is stored as its ToString() text, so a count of 7 is held as "7" in
            // this string property.
            ReminderNotificationDays = page.ReminderNotificationDays.ToString();
            ReminderNotificationAddress = page.ReminderNotificationAddress;

            ManagerNotificationDays = page.ManagerNotificationDays.ToString();
            ManagerNotificationAddress = page.ManagerNotificationAddress;

            ExistingFieldsBasePath = page.ExistingFieldsBasePath;
            DefaultRoutePage = page.DefaultRoutePage;
            // Each destination page becomes a pair whose Id is its UrlName and whose Name is its
            // PageName, the same pairing used for this model's own Id and Name. ToList builds the
            // list once here.
            AvailableDestinationPages = page.GetAvailableDestinationPages()
                .Select(p => new RouteDestinationModel
                {
                    Id = p.UrlName,
                    Name = p.PageName
                }).ToList();

            UserSelectablePageRoute = page.UserSelectablePageRoute;

            // Approve, Route, Reject
            RejectButtonName = page.RejectButtonName;
            RejectEnabled = page.RejectEnabled;

            RouteButtonName = page.RouteButtonName;
            RouteEnabled = page.RouteEnabled;

            ApproveButtonName = page.ApproveButtonName;
            ApproveEnabled = page.ApproveEnabled;

            AvailableFields = page.AvailableFields;
            Name = page.PageName;

            // Id and CurrentId both receive the page's UrlName, so they start out equal.
            Id = page.UrlName;
            Description = page.Description;
            AuditLogFilePath = page.AuditLogFilePath;
            CurrentId = page.UrlName;
            Permissions = page.Permissions;
            ApprovedSubFolders = page.ApprovedSubFolders;
            RejectedSubFolders = page.RejectedSubFolders;

            RejectedDestination = page.RejectedDestination;
            RejectedEmailMaxFileSize = page.RejectedEmailMaxFileSize;
            RejectedDeleteFileDays = page.RejectedDeleteFileDays;

            // 2.8.13
            EnableRejectionComments = page.EnableRejectionComments;

            // 2.8.15
            ShowSummaryByDefault = page.ShowSummaryByDefault;

            // 2.8.23
            ShowHistoryInDetail = page.ShowHistoryInDetail;
        }

        public string PendingDirectory { get; set; }
        public string ApprovedDirectory { get; set; }

        public string RejectedDirectory { get; set; }
        public string RejectedEmailAddress { get; set; }

        public bool KeepFileNameOnOutput { get; set; }
        public bool EnforceFolderSecurity { get; set; }
        public bool AutoOpenNextFile { get; set; }

        /// <summary>
        /// Held as text rather than a number, matching the ToString() conversion in the page
        /// constructor.
        /// </summary>
        public string ReminderNotificationDays { get; set; }
        public string ReminderNotificationAddress { get; set; }

        public string ManagerNotificationDays { get; set; }
        public string ManagerNotificationAddress { get; set; }

        public string ExistingFieldsBasePath { get; set; }
        public string DefaultRoutePage { get; set; }
        /// <summary>
        /// Filled only by the page constructor; it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        public List<RouteDestinationModel> AvailableDestinationPages { get; set; }
        public bool UserSelectablePageRoute { get; set; }

        // Approve, Route ,Reject
        public string RejectButtonName { get; set; }
        public bool RejectEnabled { get; set; }

        public string RouteButtonName { get; set; }
        public bool RouteEnabled { get; set; }

        public string ApproveButtonName { get; set; }
        public bool ApproveEnabled { get; set; }

        public bool ApprovedSubFolders { get; set; }
        public bool RejectedSubFolders { get; set; }
        public Helpers.IndexingDestinations RejectedDestination { get; set; }
        public int RejectedEmailMaxFileSize { get; set; }
        public int RejectedDeleteFileDays { get; set; }

        // 2.8.13
        public bool EnableRejectionComments { get; set; }

        // 2.8.15
        public bool ShowSummaryByDefault { get; set; }

        // 2.8.23
        public bool ShowHistoryInDetail { get; set; }
    }

    /// <summary>
    /// A plain Id and Name pair for one destination page, filled from that page's UrlName and
    /// PageName.
    /// </summary>
    public class RouteDestinationModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
