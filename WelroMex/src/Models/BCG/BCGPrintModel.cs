using System.Collections.Specialized;

namespace WelroMex.Models.BCG
{
    /// <summary>
    /// The printable coversheet: page and coversheet titles, the values entered and the barcode
    /// image as Base64 PNG. Values and Barcode stay null until values are given.
    /// </summary>
    public class BCGPrintModel
    {
        public string PageName { get; set; }

        public string CoversheetTitle { get; set; }

        public NameValueCollection Values { get; set; }

        public string Barcode { get; set; }
    }
}
