/*
 * Reads an ArtefactConfiguration by looking at its typeId field and deserializing the object as
 * the concrete class for that id. Only reading is supported; CanWrite being false makes the
 * serializer write these objects its own way.
 */
using System;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex.Controllers
{
    class ArtefactConfigurationConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            // Only one id is known. Any other typeId throws, and a missing typeId fails on the
            // null token.
            switch (jObject["typeId"].ToString())
            {
                case "PriraTor.ArtefactGenerator.Pdf":
                    // The concrete type does not equal the one CanConvert accepts, so this
                    // converter is not entered again.
                    return serializer.Deserialize<PdfArtefactConfiguration>(jObject.CreateReader());
            }

            throw new ArgumentOutOfRangeException();
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ArtefactConfiguration);
        }
    }
}
