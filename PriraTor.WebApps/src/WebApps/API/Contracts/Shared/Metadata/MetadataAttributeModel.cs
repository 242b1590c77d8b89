/*
 * A metadata item's attribute, held as a key and value pair of strings.
 */
namespace PriraTor.WebApps.API.Contracts.Shared.Metadata
{
    public class MetadataAttributeModel
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
