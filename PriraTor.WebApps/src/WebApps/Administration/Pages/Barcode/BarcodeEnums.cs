namespace PriraTor.WebApps.Administration.Pages.Barcode
{
    /// <summary>
    /// How a coversheet is given to the user.
    /// </summary>
    public enum OutputFormat
    {
        Screen,
        Pdf
    }

    /// <summary>
    /// What the coversheet records as the user who generated it.
    /// </summary>
    public enum GeneratedBySource
    {
        None,
        ReceiptedUser,
        ReceiptedUserEmail
    }
}
