namespace PriraTor.WebApps.Administration.Pages.Indexing
{
    /// <summary>
    /// Format of the metadata written with an output; Disabled writes none.
    /// </summary>
    public enum DirectoryOutputFormat
    {
        Xml,
        Json,
        Disabled
    }
}
