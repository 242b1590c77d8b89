/*
 * Editor model for a WSA page, adding scanner configuration, a temp path, initial JSON, and a
 * destination alongside a dictionary of available destinations.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;

namespace WelroMex.Models.Administration
{
    public class AdminWSAPageModel : PageEditorModelBase<WSAPage>
    {
        public AdminWsaPageScannerConfigurationModel ScannerConfiguration { get; set; }

        public string TempPath { get; set; }

        public string InitJson { get; set; }

        public IDictionary<string, string> AvailableDestinations { get; set; }

        public string Destination { get; set; }

        public bool OpenTarget { get; set; }
    }
}
