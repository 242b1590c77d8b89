/*
 * Editor-side model of a LookupField that can be built from the data object, from JSON or from
 * posted form values, and turned back into a LookupField by ToDataObject. The names swap sides:
 * the model's FieldName holds the field's display name and FieldId holds the field's internal
 * name.
 */
using System.Collections.Specialized;
using WelroMex.Models.Shared.Fields;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace WelroMex.Models.Settings.Fields
{
    public class LookupFieldModel : FieldModel<LookupField>
    {
        internal LookupFieldModel()
        {
        }

        public LookupFieldModel(LookupField lookupField)
            : base(lookupField)
        {
            // DisplayName goes into FieldName and FieldName into FieldId; ToDataObject reverses
            // this mapping, so the two must change together.
            this.FieldName = lookupField.DisplayName;
            this.FieldId = lookupField.FieldName;
            this.ConnectionString = lookupField.ConnectionString;
            this.ProviderName = lookupField.ProviderName;
            this.Query = lookupField.Query;
            this.ValidationMandatory = lookupField.ValidationMandatory;
            this.ValidationRegex = lookupField.ValidationRegex;
            this.ValidationRegexMessage = lookupField.ValidationRegexMessage;
            this.LookupFieldType = lookupField.FieldType;
        }

        /// <summary>
        /// Returns a new LookupField; DisplayOrder is not set here and so gets the base default of
        /// int.MaxValue.
        /// </summary>
        public override Field ToDataObject()
        {
            return new LookupField
            {
                FieldName = this.FieldId,
                ConnectionString = this.ConnectionString,
                DisplayName = this.FieldName,
                ProviderName = this.ProviderName,
                Query = this.Query,
                ValidationMandatory = this.ValidationMandatory,
                ValidationRegex = this.ValidationRegex,
                ValidationRegexMessage = this.ValidationRegexMessage,
                FieldType = this.LookupFieldType,
                ShowInSummary = this.ShowInSummary
            };
        }

        public static LookupFieldModel FromJson(JToken token)
        {
            // Deserializes with a fresh default serializer that also uses FieldModelConverter.
            return token.ToObject<LookupFieldModel>(JsonSerializer.CreateDefault(new JsonSerializerSettings
            {
                Converters = {new FieldModelConverter()}
            }));
        }

        public static LookupFieldModel FromForm(NameValueCollection form)
        {
            bool validationMandatory;
            // A missing or unparseable ValidationMandatory value leaves the flag false.
            bool.TryParse(form["LookupField.ValidationMandatory"], out validationMandatory);
            // int.Parse throws if the lookup type is missing or not a number, and the cast accepts
            // any integer, so "1" becomes enum value 1 whether or not a member has that value;
            // ShowInSummary is not read from the form.
            return new LookupFieldModel
            {
                FieldId = form["LookupField.FieldId"],
                FieldName = form["LookupField.FieldName"],
                ValidationMandatory = validationMandatory,
                ValidationRegex = form["LookupField.ValidationRegex"],
                ValidationRegexMessage = form["LookupField.ValidationRegexMessage"],
                LookupFieldType = (Helpers.LookupFieldTypesForAdmin) int.Parse(form["LookupField.LookupFieldType"]),
                ProviderName = form["LookupField.ProviderName"],
                ConnectionString = form["LookupField.ConnectionString"],
                Query = form["LookupField.Query"]
            };
        }

        /// <summary>
        /// Serialized to JSON as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Helpers.LookupFieldTypesForAdmin LookupFieldType { get; set; }

        public string ValidationRegexMessage { get; set; }

        public string ValidationRegex { get; set; }

        public bool ValidationMandatory { get; set; }

        public string Query { get; set; }

        public string ProviderName { get; set; }

        public string ConnectionString { get; set; }
    }
}
