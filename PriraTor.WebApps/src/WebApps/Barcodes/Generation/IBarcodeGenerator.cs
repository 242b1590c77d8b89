using System.IO;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Barcodes.Generation
{
    /// <summary>
    /// Draws a barcode as a PNG image.
    /// </summary>
    public interface IBarcodeGenerator
    {
        /// <summary>
        /// Writes the image of the payload's text, in the payload's symbology, to the target.
        /// The target is left open at the end of the image.
        /// </summary>
        Task Generate(BarcodePayload payload, Stream target);
    }
}
