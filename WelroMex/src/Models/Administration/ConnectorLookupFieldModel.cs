/*
 * Editor model for a connector lookup field that converts in both directions. The public
 * constructor copies a stored ConnectorLookupField, ToDataObject builds a new one back, and
 * FromForm builds the model from posted form values. Names swap roles: the model's FieldName holds
 * the stored DisplayName and its FieldId holds the stored FieldName.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Shared.Fields;
using Newtonsoft.Json.Linq;

namespace WelroMex.Models.Administration
{
    public class ConnectorLookupFieldModel : FieldModel<ConnectorLookupField>
    {
        public ConnectorLookupFieldModel(ConnectorLookupField field) : base(field)
        {
            ConnectorSource = field.ConnectorSource;
            FieldName = field.DisplayName;
            FieldId = field.FieldName;
            // ToDictionary throws if two saved settings share a key.
            LookupSettings = field.Settings.ToDictionary(s => s.Key, s => s.Value);
            LookupType = field.Type;
            Required = field.Required;
        }

        public ConnectorLookupFieldType LookupType { get; set; }
        public bool Required { get; set; }

        internal ConnectorLookupFieldModel()
        {
        }

        public string ConnectorSource { get; set; }

        public IDictionary<string, string> LookupSettings { get; set; }

        public override Field ToDataObject()
        {
            return new ConnectorLookupField
            {
                ConnectorSource = this.ConnectorSource,
                DisplayName = this.FieldName,
                FieldName = this.FieldId,
                Settings = LookupSettings.Select(s => new SavedSetting {Key = s.Key, Value = s.Value}).ToArray(),
                Type = LookupType,
                Required = Required,
                ShowInSummary = ShowInSummary
            };
        }

        public static ConnectorLookupFieldModel FromForm(NameValueCollection form, NameValueCollection unvalidatedForm)
        {
            // With no unvalidated collection, lookupSettings is read from the validated form as
            // well.
            if (unvalidatedForm == null)
                unvalidatedForm = form;

            bool required;
            // A missing or unreadable Required value leaves required false.
            bool.TryParse(form["Field.Required"], out required);

            // lookupSettings must be a JSON array of objects with id and value, e.g.
            // [{"id":"a","value":"1"}] gives the pair a to 1; a null or malformed string makes
            // JArray.Parse throw, duplicate ids make ToDictionary throw, and a non-numeric
            // Field.LookupType makes int.Parse throw.
            var retModel = new ConnectorLookupFieldModel()
            {
                FieldName = form["Field.FieldName"],
                FieldId = form["Field.FieldId"],
                ConnectorSource = form["Field.Source"],
                LookupSettings = JArray.Parse(unvalidatedForm["lookupSettings"])
                    .Select(j => new KeyValuePair<string, string>(j["id"].Value<string>(), j["value"].Value<string>()))
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                LookupType = (ConnectorLookupFieldType)int.Parse(form["Field.LookupType"]),
                Required = required
            };
            return retModel;
        }
    }
}
