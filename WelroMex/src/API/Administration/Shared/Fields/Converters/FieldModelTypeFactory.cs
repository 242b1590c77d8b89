/*
 * Chooses which concrete Field subclass to create while deserialising JSON. It reads the string in
 * the object's "type" property and returns a new, empty instance of the matching class.
 */
using System;
using WelroMex.API.Administration.Shared.Fields.Models;
using WelroMex.API.Util;
using Newtonsoft.Json.Linq;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class FieldModelTypeFactory : JsonCreationConverter<Field>
    {
        protected override Field Create(Type objectType, JObject jObject)
        {
            // The lookup is an exact, case-sensitive comparison, so "Custom" does not match
            // "custom".
            var type = jObject["type"].Value<string>();

            switch (type)
            {
                case "custom":
                    return new CustomField();
                case "grid":
                    return new GridField();
                case "lookup":
                    return new LookupField();
                case "existing":
                    return new ExistingField();
                case "image":
                    return new ImageField();
                case "upload":
                    return new UploadField();
                case "user":
                    return new UserField();
                // Four separate integration discriminators each map to their own class.
                case "integration-browse":
                    return new IntegrationBrowseField();
                case "integration-search":
                    return new IntegrationSearchField();
                case "integration-lookup":
                    return new IntegrationLookupField();
                case "integration-find":
                    return new IntegrationFindField();
                case "separator":
                    return new Separator();
                case "signature":
                    return new SignatureField();
                case "html":
                    return new HtmlField();
                // The "datetime" discriminator produces DateField; the string does not follow the
                // class name.
                case "datetime":
                    return new DateField();
                case "payment":
                    return new PaymentField();
                // Any discriminator not listed here, including a new field type that has no case,
                // ends deserialisation with ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
