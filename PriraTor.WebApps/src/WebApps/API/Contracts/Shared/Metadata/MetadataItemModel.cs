/*
 * Models metadata for the API as a tree of items. Each item has an id, a name and attributes, and
 * is either a single string value or a collection or object whose Values hold further items of any
 * kind.
 */
using Newtonsoft.Json;

namespace PriraTor.WebApps.API.Contracts.Shared.Metadata
{
    /// <summary>
    /// API form of a metadata item. Type tells the kind apart in JSON: "single", "collection" or
    /// "object".
    /// </summary>
    [JsonConverter(typeof(MetadataItemModelConverter))]
    public abstract class MetadataItemModel
    {
        /// <summary>
        /// Has no setter, so reading JSON never sets it; each subclass returns the converter's
        /// matching constant.
        /// </summary>
        public abstract string Type { get; }

        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Starts as an empty array, so an item read without attributes still has one to enumerate.
        /// </summary>
        public MetadataAttributeModel[] Attributes { get; set; } = new MetadataAttributeModel[0];
    }

    public class SingleMetadataModel : MetadataItemModel
    {
        public override string Type => MetadataItemModelConverter.Single;

        public string Value { get; set; }
    }

    public class CollectionMetadataModel : MetadataItemModel
    {
        public override string Type => MetadataItemModelConverter.Collection;

        public MetadataItemModel[] Values { get; set; } = new MetadataItemModel[0];
    }

    public class ObjectMetadataModel : MetadataItemModel
    {
        public override string Type => MetadataItemModelConverter.Object;

        public MetadataItemModel[] Values { get; set; } = new MetadataItemModel[0];
    }
}
