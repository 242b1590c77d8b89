/*
 * Reads an OutputConfiguration as either the filesystem or the email class, chosen by the object's
 * typeId. Before deserializing, it adds OutputItemConverter to the serializer so that output items
 * nested in either class are read as their own concrete types. Writing is not supported.
 */
using System;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex.Controllers
{
    class OutputConfigurationConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);
            // Added to the serializer passed in, so the item converter stays registered for the
            // rest of that serializer's use.
            serializer.Converters.Add(new OutputItemConverter());

            // For example, a typeId of PriraTor.OutputConfiguration.Email selects
            // EmailOutputConfiguration.
            switch (jObject["typeId"].ToString())
            {
                case "PriraTor.OutputConfiguration.Filesystem":
                    return serializer.Deserialize<FilesystemOutputConfiguration>(jObject.CreateReader());
                case "PriraTor.OutputConfiguration.Email":
                    return serializer.Deserialize<EmailOutputConfiguration>(jObject.CreateReader());
            }

            // Any unknown typeId ends here; a missing typeId fails earlier on the null token.
            throw new ArgumentOutOfRangeException();

        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(OutputConfiguration);
        }
    }
}
