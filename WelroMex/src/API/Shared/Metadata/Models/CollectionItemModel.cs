/*
 * A collection entry: a string value with its array of metadata attributes.
 */
using PriraTor.WebApps.API.Contracts.Shared.Metadata;

namespace WelroMex.API.Shared.Metadata.Models
{
    public class CollectionItemModel
    {
        public string Value { get; set; }
        public MetadataAttributeModel[] Attributes { get; set; }
    }
}
