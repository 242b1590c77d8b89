/*
 * Entry point for reading OutputSettings. It builds the object by hand, turning each entry of the
 * artefacts and outputs arrays into its concrete configuration class through converters it
 * registers on the serializer. Reading is the only supported direction.
 */
using System;
using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex.Controllers
{
    class OutputSettingsConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanWrite => false;
        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            var settings = new OutputSettings();
            var o = JObject.Load(reader);

            // Registered before the arrays are read, so that ToObject with this serializer
            // dispatches on typeId; both converters remain on the serializer afterwards.
            serializer.Converters.Add(new ArtefactConfigurationConverter());
            serializer.Converters.Add(new OutputConfigurationConverter());

            // Array order is kept and an empty array gives an empty result. A missing key makes
            // GetValue return null, and Select then throws ArgumentNullException.
            settings.Artefacts = o.GetValue("artefacts").AsJEnumerable()
                .Select(a => a.ToObject<ArtefactConfiguration>(serializer))
                .ToArray();

            // Each output entry goes through OutputConfigurationConverter, which in turn registers
            // the item converter for its nested items.
            settings.Outputs = o.GetValue("outputs").AsJEnumerable()
                .Select(a => a.ToObject<OutputConfiguration>(serializer))
                .ToArray();

            return settings;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(OutputSettings);
        }
    }
}
