/*
 * Creates a barcode from its configuration and returns it as a Stream.
 */
using WelroMex.New_Business.Services.Barcode;
using System.IO;

namespace WelroMex.New_Business.Services
{
    public interface IBarcodeService
    {
        Stream Create(IBarcodeConfiguration configuration);
    }
}
