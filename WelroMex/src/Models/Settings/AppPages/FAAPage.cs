/*
 * Settings for the FAA page type: directory paths for pending, approved and rejected files,
 * rejection handling, notification settings, its fields and route, reject and approve actions with
 * their button captions. The constructor sets the offered field types and switches all three
 * actions on by default. GetAvailableDestinationPages reads the application's global page list, so
 * Startup.AppSetting must be loaded before it is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using WelroMex.Models.Administration;
using WelroMex.Models.Settings.Fields;
using WelroMex.New_Core.Types;
using WelroMex.Util;
using LanguageLibrary.Properties;
using Newtonsoft.Json;

namespace WelroMex.Models.Settings.AppPages
{
    public class FAAPage : AppPage, IFieldedPage, IRouteablePage
    {
        public FAAPage()
        {
            AvailableFields = new AvailableFieldModel[]
            {
                new AvailableFieldModel("CustomField"),
                new AvailableFieldModel("LookupField"),
                new AvailableFieldModel("ExistingField"),
                new AvailableFieldModel("MoveFileToField"),
                new AvailableFieldModel("GridField"),
                new AvailableFieldModel("BrowseField"),
                new AvailableFieldModel("UserInfoField"),
                new AvailableFieldModel("ConnectorSearchField"),
                new AvailableFieldModel("ConnectorLookupField")
            };

            // Button captions come from the localized resources, so a new page shows the current
            // UI culture's text until changed; route and approve both use RIA resource strings.
            RouteButtonName = Resources.RIA_Route_Button;
            RejectButtonName = Resources.FAA_Reject_Button;
            ApproveButtonName = Resources.RIA_Submit_Button;
            PageType = PageType.FAA;

            // All three actions start enabled, approved and rejected files start with subfolders
            // on, and rejection comments start off.
            RouteEnabled = true;
            RejectEnabled = true;
            ApproveEnabled = true;
            EnableRejectionComments = false;
            ApprovedSubFolders = true;
            RejectedSubFolders = true;
        }

        public string PendingDirectory { get; set; }

        public string ApprovedDirectory { get; set; }

        public bool ApprovedSubFolders { get; set; }

        public string RejectedDirectory { get; set; }

        public bool RejectedSubFolders { get; set; }

        public Helpers.IndexingDestinations RejectedDestination { get; set; }

        public int RejectedEmailMaxFileSize { get; set; }

        public int RejectedDeleteFileDays { get; set; }

        public string RejectedEmailAddress { get; set; }

        public int ReminderNotificationDays { get; set; }

        public string ReminderNotificationAddress { get; set; }

        public int ManagerNotificationDays { get; set; }

        public string ManagerNotificationAddress { get; set; }

        public bool EnforceFolderSecurity { get; set; }

        /// <summary>
        /// Fields is not created by the constructor and stays null until assigned, unlike BCGPage,
        /// which starts with an empty list.
        /// </summary>
        public List<Field> Fields { get; set; }

        public string ExistingFieldsBasePath { get; set; }

        public bool AutoOpenNextFile { get; set; }
        public bool KeepFileNameOnOutput { get; set; }

        /// <summary>
        /// Get-only and filled once in the constructor with nine field type names.
        /// </summary>
        public IEnumerable<AvailableFieldModel> AvailableFields { get; }

        public string DefaultRoutePage { get; set; }

        public bool UserSelectablePageRoute { get; set; }

        /// <summary>
        /// Returns every FAAPage in the configured pages as a new array, including this page itself
        /// when it is in that list; OfType drops every other page type, and changing the returned
        /// array does not alter the configured list.
        /// </summary>
        public ICollection<AppPage> GetAvailableDestinationPages()
        {
            return Startup.AppSetting.AppPages.OfType<FAAPage>().ToArray();
        }
        
        public string ApproveButtonName { get; set; }

        public bool ApproveEnabled { get; set; }

        public bool RejectEnabled { get; set; }

        public string RejectButtonName { get; set; }

        public bool RouteEnabled { get; set; }

        public string RouteButtonName { get; set; }

        public bool EnableRejectionComments { get; set; }

        public bool ShowSummaryByDefault { get; set; }

        public bool ShowHistoryInDetail { get; set; }
    }
}
