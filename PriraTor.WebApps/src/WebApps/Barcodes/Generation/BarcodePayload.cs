namespace PriraTor.WebApps.Barcodes.Generation
{
    /// <summary>
    /// What to draw: the symbology by name (Code39Standard, Code128, DataMatrix, Pdf417, QR), the
    /// text to encode and, for the stacked symbology Pdf417, the number of data columns.
    /// </summary>
    public class BarcodePayload
    {
        public string Type { get; set; }

        public string Text { get; set; }

        public int Columns { get; set; }
    }
}
