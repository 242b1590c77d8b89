/*
 * Turns the raw strings posted for one custom form field into a typed result, choosing the result
 * shape from the field's configured type. Single-value types take the one posted string and turn
 * blank input into null. Checkbox keeps every posted value, a date is parsed with the current
 * culture, and a multi-select arrives as one JSON array string that is split into its elements. An
 * unrecognised type is logged as a warning and rejected with an exception.
 */
using System;
using System.Globalization;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;
using PriraTor.WebApps.Util;
using Newtonsoft.Json.Linq;
using Serilog;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    public class CustomFieldTranslator : MvcFieldValueTranslator<CustomField>
    {
        private readonly ILogger _logger;

        public CustomFieldTranslator(ILogger logger)
        {
            _logger = logger;
        }

        protected override IFieldResult<CustomField> Translate(string[] values, CustomField field)
        {
            _logger.Verbose("Field is {FieldType}. Matching", field.FieldType);
            switch (field.FieldType)
            {
                case FieldTypes.TextBox:
                {
                    // Single throws unless exactly one value was posted. A null array
                    // short-circuits to null, and blank or whitespace text also becomes null.
                    return new TextBoxFieldResult(field)
                    {
                        Value = string.IsNullOrWhiteSpace(values?.Single())
                            ? (string)null
                            : values.Single()
                    };
                }
                case FieldTypes.DropDown:
                {
                    // Keeps the one non-blank entry, so ["", "B"] yields "B". All-blank or empty
                    // input yields null, and two non-blank entries make SingleOrDefault throw.
                    return new DropDownFieldResult(field)
                    {
                        Value = values?.SingleOrDefault(v => !string.IsNullOrWhiteSpace(v))
                    };
                }
                case FieldTypes.TextArea:
                    // An empty array gives null here, while more than one value throws.
                    return new TextAreaFieldResult(field)
                    {
                        Value = string.IsNullOrWhiteSpace(values?.SingleOrDefault()) ? null : values.Single()
                    };
                case FieldTypes.Date:
                    // Exactly one posted value is required; any other count throws.
                    var raw = values.Single();
                    DateTime? dateValue = null;
                    if (!string.IsNullOrWhiteSpace(raw))
                    {
                        _logger.Debug("Attempting to parse Date value " + raw + " using culture " + CultureInfo.CurrentCulture.Name + " with format " + CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                        // TryParse reads raw under the current culture, so the same text can parse
                        // differently from one request culture to another. When parsing fails,
                        // Value stays null and TextValue still carries the raw text.
                        dateValue = DateTime.TryParse(raw, out DateTime parsedDate) ? parsedDate : dateValue;
                    }
                    return new CustomDateFieldResult(field)
                    {
                        Value = dateValue,
                        TextValue = raw
                    };
                case FieldTypes.Radio:
                    var radio = values?.SingleOrDefault();
                    return new RadioFieldResult(field)
                    {
                        Value = string.IsNullOrEmpty(radio) ? null : radio
                    };
                case FieldTypes.Checkbox:
                    return new CheckBoxFieldResult(field)
                    {
                        Values = values
                    };
                case FieldTypes.MultiSelect:
                    var rawValue = values.SingleOrDefault();
                    var resultList = new System.Collections.Generic.List<string>();
                    if (!rawValue.IsNullOrWhitespace())
                    {
                        _logger.Verbose("Converting Json Object");
                        // JArray.Parse throws when the text is not a JSON array. Each element's
                        // ToString is stored, so ["a","b"] becomes the two strings a and b.
                        var jsonArray = JArray.Parse(rawValue);
                        foreach (var token in jsonArray)
                        {
                            resultList.Add(token.ToString());
                        }
                    }
                    return new MultiSelectFieldResult(field)
                    {
                        Values = resultList.ToArray()
                    };
                case FieldTypes.ReadOnly:
                    throw new NotImplementedException();
                default:
                    // The unlisted type is logged before the throw so it appears in the log.
                    _logger.Warning("Field type {FieldType} is not supported", field.FieldType);
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
