/*
 * Builds the matching Observee subtype from JSON by reading its "type" field. The converter only
 * reads: CanWrite is false, so the serializer never calls WriteJson and writes Observee values
 * with its default handling.
 */
#region

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace WelroMex.API.Administration.Pages.Monitor.Models
{
    public class ObserveeConverter : JsonConverter<Observee>
    {
        public override void WriteJson(JsonWriter writer, Observee value, JsonSerializer serializer)
        {
            throw new System.InvalidOperationException();
        }

        public override Observee ReadJson(JsonReader reader, System.Type objectType, Observee existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            JObject observeeObject = JObject.Load(reader);

            // A missing "type" property makes Property return null, so this line throws; an
            // unrecognised type value falls to the default case and yields null.
            switch (observeeObject.Property("type").Value.ToString())
            {
                case "indexing":
                    // ToObject without a serializer argument uses default settings, not the
                    // serializer passed in.
                    return observeeObject.ToObject<IndexingObservee>();
                case "directory":
                    return observeeObject.ToObject<DirectoryObservee>();
                default:
                    return null;
            }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }
    }
}
