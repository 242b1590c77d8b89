using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelroMex.API.Administration.Pages.Barcodes.Models
{
    /// <summary>
    /// How the coversheet is made: the barcode's symbology, columns (Pdf417) and resolution, what
    /// it records as its generator and whether it is shown as a page or a PDF.
    /// </summary>
    public class Settings
    {
        public string AuditLogFilePath { get; set; }

        public string BarcodeType { get; set; }

        public int BarcodeColumns { get; set; }

        public int BarcodeDpi { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public Sources GeneratedByField { get; set; }

        public OutputFormat OutputFormat { get; set; }
    }
}
