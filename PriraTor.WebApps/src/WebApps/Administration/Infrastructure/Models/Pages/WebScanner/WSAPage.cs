using PriraTor.WebApps.Administration.Infrastructure.Pages;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner
{
    /// <summary>
    /// Web scanner page as stored in the settings; scans go to the page named by TargetPageId.
    /// </summary>
    public class WSAPage : AppPage
    {
        public WSAPage()
        {
            PageType = PageType.WebScannerPage;
        }

        public string TempPath { get; set; }
        public string TargetPageId { get; set; }

        /// <summary>
        /// A single scanner; when set, Instances is not offered.
        /// </summary>
        public WebScannerInstance Instance { get; set; }
        public WebScannerInstance[] Instances { get; set; }
        public bool OpenTarget { get; set; }
    }
}
