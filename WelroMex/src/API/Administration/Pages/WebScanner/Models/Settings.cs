/*
 * Scanner settings of a web scanner page; the profile maps its four scalar values to and from
 * fields on the stored page.
 */
namespace WelroMex.API.Administration.Pages.WebScanner.Models
{
    public class Settings
    {
        public ScannerInstance Instance { get; set; }

        public ScannerInstance[] Instances { get; set; }

        public string AuditLogFilePath { get; set; }
        
        public string TempPath { get; set; }
        public string TargetPageId { get; set; }
        public bool OpenTarget { get; set; }
    }
}
