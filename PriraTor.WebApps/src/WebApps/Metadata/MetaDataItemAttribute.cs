/*
 * Immutable key and value pair, built wherever metadata attributes are copied or read.
 */
namespace PriraTor.WebApps.Metadata
{
    public class MetaDataItemAttribute : IMetaDataItemAttribute
    {
        public MetaDataItemAttribute(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public string Value { get; }
    }
}
