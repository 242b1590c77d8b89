/*
 * Editor model for a connector search field, converting a stored ConnectorSearchField to and from
 * form-friendly values. The constructor and ToDataObject map DisplayName to FieldName and
 * FieldName to FieldId. They also convert settings between saved pairs and a dictionary, and turn
 * the restrict and default-shown lists into comma-joined strings and back. FromForm builds the
 * model from posted values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Shared.Fields;
using Newtonsoft.Json.Linq;

namespace WelroMex.Models.Administration
{
    public class ConnectorSearchFieldModel : FieldModel<ConnectorSearchField>
    {
        internal ConnectorSearchFieldModel()
        {
        }

        public ConnectorSearchFieldModel(ConnectorSearchField field) :
            base(field)
        {
            ConnectorSource = field.ConnectorSource;
            ConnectorAction = field.ConnectorAction;
            FieldName = field.DisplayName;
            FieldId = field.FieldName;
            // ToDictionary throws if two saved settings share a key.
            SearchSettings = field.Settings.ToDictionary(s => s.Key, s => s.Value);
            ImportIdXPath = field.ImportIdXPath;
            ImportNameXPath = field.ImportNameXPath;
            ImportExisting = field.ImportExisting;
            Required = field.Required;

            // A null or empty list leaves the string property null; e.g. ["a","b"] becomes "a,b".
            if (field.RestrictFields != null && field.RestrictFields.Any())
                RestrictFields = string.Join(",", field.RestrictFields);

            if (field.DefaultShown != null && field.DefaultShown.Any())
                DefaultShown = string.Join(",", field.DefaultShown);
        }

        public string ConnectorSource { get; set; }

        public string ConnectorAction { get; set; }

        public IDictionary<string, string> SearchSettings { get; set; }

        public string ImportIdXPath { get; set; }

        public string ImportNameXPath { get; set; }

        public bool ImportExisting { get; set; }
        public string RestrictFields { get; set; }
        public string DefaultShown { get; set; }
        public bool Required { get; set; }

        public override Field ToDataObject()
        {
            // Split does no trimming, so "a, b" yields "a" and " b", and a null or empty string
            // gives an empty array rather than null; SearchSettings must be non-null or Select
            // throws.
            return new ConnectorSearchField
            {
                ConnectorSource = this.ConnectorSource,
                ConnectorAction = this.ConnectorAction,
                DisplayName = this.FieldName,
                FieldName = this.FieldId,
                Settings = SearchSettings.Select(s => new SavedSetting{ Key = s.Key, Value =s.Value}).ToArray(),
                ImportIdXPath = this.ImportIdXPath,
                ImportNameXPath = this.ImportNameXPath,
                ImportExisting = this.ImportExisting,
                RestrictFields = string.IsNullOrEmpty(RestrictFields) ? new string[]{ } : RestrictFields.Split(','),
                DefaultShown = string.IsNullOrEmpty(DefaultShown) ? new string[] { } : DefaultShown.Split(','),
                Required = Required,
                ShowInSummary = ShowInSummary
            };
        }

        /// <summary>
        /// FieldName, lookupSettings and both XPath values come from the unvalidated collection,
        /// the rest from the validated form, so unvalidated must be non-null.
        /// </summary>
        public static ConnectorSearchFieldModel FromForm(NameValueCollection form, NameValueCollection unvalidated)
        {
            bool required;
            // Required stays false if the value is missing or not a boolean.
            bool.TryParse(form["Field.Required"], out required);

            // ImportExisting is true only for the exact value "on", which a checked HTML checkbox
            // posts by default; lookupSettings takes the same id/value JSON array as the lookup
            // field and throws on malformed JSON or duplicate ids.
            return new ConnectorSearchFieldModel()
            {
                FieldName = unvalidated["Field.FieldName"],
                FieldId = form["Field.FieldId"],
                ConnectorSource = form["Field.Source"],
                ConnectorAction = form["Field.Action"],
                SearchSettings = JArray.Parse(unvalidated["lookupSettings"])
                    .Select(j =>  new KeyValuePair<string, string>(j["id"].Value<string>(), j["value"].Value<string>()))      
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                ImportIdXPath = unvalidated["Field.ImportIdXPath"],
                ImportNameXPath = unvalidated["Field.ImportNameXPath"],
                ImportExisting = form["Field.ImportExisting"] == "on",
                RestrictFields = form["Field.RestrictFields"],
                DefaultShown = form["Field.DefaultShown"],
                Required = required
            };
        }
    }
}
