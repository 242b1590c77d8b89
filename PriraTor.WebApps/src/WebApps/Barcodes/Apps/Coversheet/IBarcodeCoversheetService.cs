using System.IO;
using System.Threading.Tasks;
using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.Barcodes.Apps.Coversheet
{
    /// <summary>
    /// Coversheets of the barcode coversheet pages: a barcode carrying the values entered on the
    /// page, alone or on a printable PDF page.
    /// </summary>
    public interface IBarcodeCoversheetService
    {
        /// <summary>
        /// Writes the PNG image of the barcode to the target. Without a barcode type the page's type
        /// is used.
        /// </summary>
        Task GenerateBarcode(string pageId, IMetadataCollection metadata, Stream target, string barcodeType = null);

        /// <summary>
        /// Writes the coversheet PDF (page title, barcode and values) to the target. Without a
        /// barcode type the page's type is used.
        /// </summary>
        Task GeneratePdf(string pageId, IMetadataCollection metadata, Stream target, string barcodeType = null);
    }
}
