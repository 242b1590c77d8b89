/*
 * Immutable barcode configuration that holds one data string, fixed at construction.
 */
namespace WelroMex.New_Business.Services.Barcode
{
    public class QRConfiguration : IBarcodeConfiguration
    {
        public QRConfiguration(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }
}
