/*
 * Reads a Generated artefact entry from JSON by loading it as a JObject and switching on its
 * typeId string. Only the PDF generator string is recognised, and it becomes a PdfGeneratorModel.
 * Because CanWrite is false, WriteJson is never called and output uses default serialization.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex.API.Administration.Pages.Forms.Models
{
    
    internal class GeneratedConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new InvalidOperationException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var item = JObject.Load(reader);
            var type = item["typeId"].Value<string>();

            switch (type)
            {
                case "PriraTor.ArtefactGenerator.Pdf":
                    return item.ToObject<PdfGeneratorModel>();
            }

            // Any other typeId yields null for that array element.
            return null;
        }

        public override bool CanConvert(Type objectType)
        {
            return (typeof(Generated)).IsAssignableFrom(objectType);
        }

        public override bool CanRead => true;
        public override bool CanWrite => false;
    }
}
