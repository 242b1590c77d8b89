namespace PriraTor.WebApps.Administration.Infrastructure.Pages
{
    /// <summary>
    /// Kind of a stored page; set by each page class, never stored.
    /// </summary>
    public enum PageType
    {
        BCGPage,
        FUAPage,
        FAAPage,
        RIAPage,
        CBGPage,
        MTFPage,
        DFAPage,
        WebScannerPage,
        QLAPage
    }
}
