/*
 * Reads polymorphic OutputFileItem values from JSON. Each element is loaded as a JObject, and its
 * exact-case typeId picks the artefact, bundle or metadata subclass whose TypeId getter returns
 * the same string. An unknown string gives a null element. The generic base limits the converter
 * to OutputFileItem and its subclasses, and because CanWrite is false, WriteJson's throw is never
 * reached during serialization.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class OutputFileItemConverter : JsonConverter<OutputFileItem>
    {
        public override bool CanRead => true;
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, OutputFileItem value, JsonSerializer serializer)
        {
            throw new InvalidOperationException();
        }


        public override OutputFileItem ReadJson(JsonReader reader, Type objectType, OutputFileItem existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var item = JObject.Load(reader);
            var type = item["typeId"].Value<string>();

            switch (type)
            {
                case "PriraTor.OutputItem.Artefact":
                    return item.ToObject<ArtefactOutputFileItem>();
                case "PriraTor.OutputItem.Bundle":
                    return item.ToObject<BundleOutputFileItem>();
                case "PriraTor.OutputItem.Metadata":
                    return item.ToObject<MetadataOutputFileItem>();
            }

            return null;
        }
    }
}
