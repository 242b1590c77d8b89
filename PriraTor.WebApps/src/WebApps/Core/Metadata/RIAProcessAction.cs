namespace PriraTor.WebApps.Core.Metadata
{
    /// <summary>
    /// The actions an indexing page can take on an item.
    /// </summary>
    public enum RIAProcessAction
    {
        Submit,
        Route,
        Reject,
        Defer
    }
}
