/*
 * Reads an OutputItem, or any subclass of it, as the artefact, metadata or bundle item named by
 * its typeId. Because CanWrite keeps its default, writing such an item through a serializer that
 * holds this converter reaches WriteJson and throws NotSupportedException.
 */
using System;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex.Controllers
{
    class OutputItemConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            // The serializer passed in is replaced with a fresh default one, so none of the
            // caller's converters or settings apply inside an item. This also keeps the subclass
            // match in CanConvert from sending the concrete types back into this converter.
            serializer = new JsonSerializer();
            var jObject = JObject.Load(reader);

            switch (jObject["typeId"].ToString())
            {
                case "PriraTor.OutputItem.Artefact":
                    return serializer.Deserialize<ArtefactOutputItem>(jObject.CreateReader());
                case "PriraTor.OutputItem.Metadata":
                    return serializer.Deserialize<MetadataOutputItem>(jObject.CreateReader());
                case "PriraTor.OutputItem.Bundle":
                    return serializer.Deserialize<BundleOutputItem>(jObject.CreateReader());
            }

            // Any typeId other than the three above throws.
            throw new ArgumentOutOfRangeException();
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches subclasses as well, so a property declared as any subclass of OutputItem is
            // also read through the typeId switch.
            return objectType == typeof(OutputItem) || objectType.IsSubclassOf(typeof(OutputItem));
        }
    }
}
