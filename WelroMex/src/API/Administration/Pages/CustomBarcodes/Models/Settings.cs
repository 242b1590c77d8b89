/*
 * Custom barcodes settings: an audit log file path and a sequence of supported barcode type
 * strings.
 */
using System.Collections.Generic;

namespace WelroMex.API.Administration.Pages.CustomBarcodes.Models
{
    public class Settings
    {
        public string AuditLogFilePath { get; set; }
        public IEnumerable<string> SupportedBarcodeTypes { get; set; }
    }
}
