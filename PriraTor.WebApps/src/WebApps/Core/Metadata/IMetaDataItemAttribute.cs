/*
 * A key and value pair attached to a metadata item.
 */
namespace PriraTor.WebApps.Core.Metadata
{
    public interface IMetaDataItemAttribute
    {
        string Key { get; }

        string Value { get; }
    }
}
