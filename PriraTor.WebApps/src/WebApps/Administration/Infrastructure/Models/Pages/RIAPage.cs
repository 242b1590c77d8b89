/*
 * Holds an indexing page's stored settings, grouped by feature: import, pre-processing, the
 * approve, route, exception, delete, save and download actions, notifications and display. The
 * constructor fixes the page type and seeds every button caption. LegacyIndexingPage reads these
 * properties to build the page's actions, queue types, display and pre-processing pipeline.
 */
using System;
using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Indexing;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Shared;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages
{
    /// <summary>
    /// Indexing page as stored in the settings. Defaults: route, exception and submit on; custom
    /// action, delete, save and download off.
    /// </summary>
    public class RIAPage : AppPage, IFieldedPage
    {
        public RIAPage()
        {
            PageType = PageType.RIAPage;
            // XmlSerializer runs this constructor before it reads the stored elements, so a page
            // stored without a caption element keeps the caption set here.
            RouteButtonName = "Route";
            ExceptionButtonName = "Exception";
            SubmitButtonName = "Submit";
            DeleteButtonName = "Delete";
            SaveButtonName = "Save";
            DownloadButtonName = "Download";
            RouteEnabled = true;
            ExceptionEnabled = true;
            SubmitEnabled = true;
        }

        public List<Field> Fields { get; set; } = new List<Field>();

        /// <summary>
        /// Removed queue types stay in this list; LegacyIndexingPage passes them on with their
        /// Deleted flag and drops only entries that are neither shared nor personal.
        /// </summary>
        public List<QueueBase> Queues { get; set; } = new List<QueueBase>();

        // Import
        public string PendingDirectory { get; set; }
        public string ExistingFieldsBasePath { get; set; }
        public List<Guid> ScanProfiles { get; set; } = new List<Guid>();
        public bool AllowUploads { get; set; }
        public List<Permission> UploadUsers { get; set; } = new List<Permission>();
        /// <summary>
        /// Field ids; LegacyIndexingPage wraps each id as a capture field and treats a null array
        /// as empty.
        /// </summary>
        public string[] CaptureFields { get; set; } = new string[0];

        // Pre-processing
        public PreProcessing PreProcessing { get; set; } = new PreProcessing();

        // Approve
        public bool SubmitEnabled { get; set; }
        public string SubmitButtonName { get; set; }
        public string SubmitDirectory { get; set; }
        /// <summary>
        /// Null gives the submit action no output stage; the action is still offered while
        /// SubmitEnabled is set, with an empty stage list.
        /// </summary>
        public SubmitConfiguration SubmitConfiguration { get; set; }

        // Route
        public bool RouteEnabled { get; set; }
        public string RouteButtonName { get; set; }
        public bool RouteCommentsMandatory { get; set; }
        public string DefaultRoutePage { get; set; }
        public bool UserSelectablePageRoute { get; set; }
        public bool RestrictRouteToGroup { get; set; }

        // Exception
        public bool ExceptionEnabled { get; set; }
        public string ExceptionButtonName { get; set; }
        public bool ExceptionCommentsMandatory { get; set; }
        public string ExceptionDirectory { get; set; }
        /// <summary>
        /// Converted the same way as SubmitConfiguration into at most one output stage of the
        /// exception action.
        /// </summary>
        public SubmitConfiguration ExceptionConfiguration { get; set; }

        // Delete, save, download
        public bool DeleteEnabled { get; set; }
        public string DeleteButtonName { get; set; }
        public bool DeleteAllowUsers { get; set; }
        public bool DeleteAllowManagers { get; set; }
        public bool SaveEnabled { get; set; }
        public string SaveButtonName { get; set; }
        public bool DownloadEnabled { get; set; }
        public string DownloadButtonName { get; set; }

        // Notifications
        public bool NotificationsEnabled { get; set; }
        /// <summary>
        /// Nullable, so a page stored without these elements reads back as null rather than false.
        /// </summary>
        public bool? EnableAddedNotification { get; set; }
        public bool? EnableRoutedNotification { get; set; }
        public int ReminderNotificationDays { get; set; }
        public int ManagerNotificationDays { get; set; }
        public string ManagerNotificationAddress { get; set; }

        // Display
        public string DefaultListView { get; set; } = "detail";
        public bool ListContentEnabled { get; set; }
        public bool ShowSummaryByDefault { get; set; }
        public bool ListShowHistory { get; set; }
        public bool EnableSummary { get; set; }
        public bool CustomMetaDataSelection { get; set; }
        public string[] HiddenFields { get; set; } = new string[0];
        /// <summary>
        /// LegacyIndexingPage casts this to ThumbnailSize by underlying value, e.g. Medium (2)
        /// becomes the ThumbnailSize member whose value is 2.
        /// </summary>
        public ListDetailThumbnailSize ListContentThumbnailSize { get; set; }
        /// <summary>
        /// When null, LegacyIndexingPage shows auto-refresh as off with a 60-second timeout.
        /// </summary>
        public AutoRefreshConfiguration AutoRefresh { get; set; }
        public bool ListDetailEnabled { get; set; }
        /// <summary>
        /// Custom columns reach the display only when this is set and ListDetailCustomColumns is
        /// not null; otherwise the column list is empty.
        /// </summary>
        public bool ListDetailCustomColumnsEnabled { get; set; }
        public bool ListDetailShowThumbnailsEnabled { get; set; }
        public List<CustomColumn> ListDetailCustomColumns { get; set; } = new List<CustomColumn>();
        /// <summary>
        /// Besides the list's bulk actions, an enabled "merge" entry here adds the merge action to
        /// the page's actions.
        /// </summary>
        public ListDetailBulkActions BulkActions { get; set; }
        public bool AutoOpenNextFile { get; set; }
        /// <summary>
        /// Read by LegacyIndexingPage's toProcess; "newest", "smallest", "largest", "az" and "za"
        /// are recognised, and any other value opens the oldest.
        /// </summary>
        public string AutoOpenNextFileType { get; set; } = "oldest";
        public bool ShowPageBadges { get; set; }
        public string PdfViewerZoom { get; set; } = "auto";
        public string PdfSidebar { get; set; } = "thumbs";
        /// <summary>
        /// Feeds both the general display's split flag and the split action.
        /// </summary>
        public bool SplitEnabled { get; set; }
        public bool ShowHistoryInDetail { get; set; }
    }
}
