namespace PriraTor.WebApps.Administration.Infrastructure.Models
{
    public class GeneralSettings
    {
        public string AdminPassword { get; set; }

        /// <summary>
        /// Semicolon separated user names.
        /// </summary>
        public string OtherAdminUsers { get; set; }

        public bool ShowRiaSearchBox { get; set; }

        /// <summary>
        /// Seconds between two scans of the indexing queues.
        /// </summary>
        public int QueueScannerInterval { get; set; } = 60;
    }
}
