/*
 * View model for the custom barcode page: the chosen type and text, the title, and the offered
 * barcode types.
 */
using System.Collections.Specialized;

namespace WelroMex.MVC.Pages.CustomBarcode.Models
{
    public class CustomBarcodeModel
    {
        public string PageId { get; }

        public string BarcodeType { get; set; }

        public string BarcodeText { get; set; }
        /// <summary>
        /// Each offered type appears as both key and value.
        /// </summary>
        public NameValueCollection SupportedBarcodes { get; set; }
        public string Title { get; set; }
    }
}
