namespace WelroMex.New_Business.Services.Barcode
{
    /// <summary>
    /// What a barcode is to hold; each symbology has a configuration of its own.
    /// </summary>
    public interface IBarcodeConfiguration
    {
    }
}
