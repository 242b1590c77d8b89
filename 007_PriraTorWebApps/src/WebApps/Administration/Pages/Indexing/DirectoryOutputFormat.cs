namespace PriraTor.WebApps.Administration.Pages.Indexing
{
    /// <summary>
    /// Format of the metadata file written beside an exported item.
    /// </summary>
    public enum DirectoryOutputFormat
    {
        Xml,
        Json
    }
}
