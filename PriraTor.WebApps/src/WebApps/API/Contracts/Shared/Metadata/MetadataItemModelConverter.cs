/*
 * Turns JSON objects into the right metadata model subclass. ReadJson loads the whole object and
 * reads its type property. It then creates an empty instance of the matching subclass and lets the
 * serializer fill it from the same JSON. Because the attribute on the base class names this
 * converter, nested Values items pass through ReadJson again. CanWrite is false, so serializing a
 * model uses the default property-by-property output, which includes the get-only Type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PriraTor.WebApps.API.Contracts.Shared.Metadata
{
    /// <summary>
    /// Reads a metadata model as the kind named by its "type" property (any letter case); a
    /// missing type is read as a single value. Writing uses the default serialisation.
    /// </summary>
    public class MetadataItemModelConverter : JsonConverter
    {
        public const string Single = "single";
        public const string Collection = "collection";
        public const string Object = "object";

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => typeof(MetadataItemModel).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var json = JObject.Load(reader);
            var type = json.GetValue("type", StringComparison.OrdinalIgnoreCase)?.Value<string>();

            MetadataItemModel model;
            // Example: a type of "Collection" lowers to "collection" and selects
            // CollectionMetadataModel, while an unlisted type such as "list" throws.
            switch (type?.ToLowerInvariant())
            {
                case null:
                case Single:
                    model = new SingleMetadataModel();
                    break;
                case Collection:
                    model = new CollectionMetadataModel();
                    break;
                case Object:
                    model = new ObjectMetadataModel();
                    break;
                default:
                    throw new JsonSerializationException($"Unknown metadata type \"{type}\"");
            }

            // The original reader has already moved past the object, so a new reader over the
            // loaded JSON feeds Populate.
            using (var itemReader = json.CreateReader())
            {
                serializer.Populate(itemReader, model);
            }

            return model;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
            throw new NotSupportedException();
    }
}
