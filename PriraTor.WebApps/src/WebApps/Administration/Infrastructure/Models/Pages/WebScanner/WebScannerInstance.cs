namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner
{
    /// <summary>
    /// A scanner that a web scanner page offers, as stored with the page: its driver type, where
    /// it answers, the user it scans as, and the driver settings it starts its sessions with.
    /// </summary>
    public class WebScannerInstance
    {
        public string Id { get; set; }
        public string TypeId { get; set; }
        public string Address { get; set; }
        public string Username { get; set; }
        public WebScannerInstanceSetting[] Settings { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string TempPath { get; set; }
    }

    /// <summary>
    /// One driver setting of a scanner, by key.
    /// </summary>
    public class WebScannerInstanceSetting
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
