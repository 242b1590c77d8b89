using WelroMex.API.Administration.Pages.Shared.Models;
using WelroMex.API.Administration.Shared.Queues.Models;
using Permission = WelroMex.API.Administration.Shared.Permissions.Models.Permission;

namespace WelroMex.API.Administration.Pages.Indexing.Models
{
    /// <summary>
    /// An indexing page as the administration edits it. Every section is present in a new
    /// instance, so a page read from the settings fills them in place.
    /// </summary>
    public class IndexingPage : FieldedPageBase
    {
        public Permissions Permissions { get; set; } = new Permissions();

        public QueueModel[] Queues { get; set; } = new QueueModel[0];

        public Display Display { get; set; } = new Display();

        public Audit Audit { get; set; } = new Audit();

        public Actions Actions { get; set; } = new Actions();

        public Pipeline PreProcessing { get; set; } = new Pipeline();

        public Notifications Notifications { get; set; } = new Notifications();

        public Import Import { get; set; } = new Import();
    }

    /// <summary>
    /// Users work in the page's queues; managers also oversee them.
    /// </summary>
    public class Permissions
    {
        public Permission[] Users { get; set; } = new Permission[0];

        public Permission[] Managers { get; set; } = new Permission[0];
    }

    public class Audit
    {
        public string LogPath { get; set; }
    }

    /// <summary>
    /// Reminders to users (after UserRemindersDays) and managers (after ManagerRemindersDays, to
    /// ManagerRemindersAddresses) about waiting items, and mails when items are added or routed.
    /// </summary>
    public class Notifications
    {
        public int UserRemindersDays { get; set; }

        public int ManagerRemindersDays { get; set; }

        public string ManagerRemindersAddresses { get; set; }

        public bool EnableAddedNotification { get; set; }

        public bool EnableRoutedNotification { get; set; }
    }

    /// <summary>
    /// Where the page's items come from: a pending folder (Path) with metadata read at
    /// MetadataXPath, capture devices using the scan profiles, and uploads by UploadUsers.
    /// </summary>
    public class Import
    {
        public string Path { get; set; }

        public string MetadataXPath { get; set; }

        public string[] ScanProfileId { get; set; } = new string[0];

        public bool AllowUploads { get; set; }

        public Permission[] UploadUsers { get; set; } = new Permission[0];

        public ImportCapture Capture { get; set; } = new ImportCapture();
    }

    /// <summary>
    /// The ids of the custom fields a capture device fills in.
    /// </summary>
    public class ImportCapture
    {
        public string[] Fields { get; set; } = new string[0];
    }
}
