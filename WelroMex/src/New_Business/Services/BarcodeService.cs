/*
 * Renders a QR barcode configuration as a PNG image in a new memory stream, which the caller then
 * owns. Any other configuration type raises ArgumentOutOfRangeException.
 */
using System;
using System.IO;
using System.Web;
using Aspose.BarCode;
using Aspose.BarCode.Generation;
using WelroMex.New_Business.Services.Barcode;

namespace WelroMex.New_Business.Services
{
    public class BarcodeService: IBarcodeService
    {
        /// <inheritdoc />
        public Stream Create(IBarcodeConfiguration configuration)
        {
            if (configuration is QRConfiguration qrConfiguration)
            {
                var ms = new MemoryStream();
                new BarcodeGenerator(EncodeTypes.QR)
                {
                    // The data is URL-decoded before encoding, so "%20" in Data becomes a space in
                    // the QR code.
                    CodeText = HttpUtility.UrlDecode(qrConfiguration.Data),
                    Parameters =
                    {
                        Barcode =
                        {
                            IsChecksumEnabled = EnableChecksum.Yes,
                            CodeTextParameters = { Location = CodeLocation.None }
                        }, 
                        Resolution = 300f
                    }
                }.Save(ms, BarCodeImageFormat.Png);
                return ms;
            }

            // Only QRConfiguration is handled; every other IBarcodeConfiguration ends here.
            throw new ArgumentOutOfRangeException();
        }
    }
}
