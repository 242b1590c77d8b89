using System.Collections.Generic;

namespace PriraTor.WebApps.Barcodes.Coversheet
{
    /// <summary>
    /// What a coversheet shows: its heading, the barcode image (PNG) and the values the barcode
    /// carries, in order.
    /// </summary>
    public class CoversheetContent
    {
        public string Title { get; set; }

        public byte[] Barcode { get; set; }

        public IList<KeyValuePair<string, string>> Values { get; set; } = new List<KeyValuePair<string, string>>();
    }
}
