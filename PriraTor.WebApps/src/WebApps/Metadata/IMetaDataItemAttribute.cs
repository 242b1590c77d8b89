namespace PriraTor.WebApps.Metadata
{
    /// <summary>
    /// A key and value pair that qualifies a metadata item, such as its "display" text.
    /// </summary>
    public interface IMetaDataItemAttribute
    {
        string Key { get; }

        string Value { get; }
    }
}
