/*
 * Reads a polymorphic Destination from JSON by loading the object, reading its typeId string and
 * converting it to the matching concrete subclass. Writing is not supported: because CanWrite is
 * false, Json.NET never calls WriteJson and falls back to its default handling.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class DestinationConverter : JsonConverter
    {
        public override bool CanRead => true;
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new InvalidOperationException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var item = JObject.Load(reader);
            // The JObject indexer is case-sensitive, so the property must be named exactly typeId.
            var type = item["typeId"].Value<string>();

            switch (type)
            {
                case "PriraTor.OutputConfiguration.Email":
                    return item.ToObject<EmailDesination>();
                case "PriraTor.OutputConfiguration.Filesystem":
                    return item.ToObject<FilesystemDestination>();
                case "PriraTor.OutputConfiguration.Dispatch":
                    return item.ToObject<DispatchDesination>();
            }

            // Any unrecognised typeId yields null, so that slot in Output.Destinations becomes
            // null.
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            return (typeof(Destination)).IsAssignableFrom(objectType);
        }
    }
}
