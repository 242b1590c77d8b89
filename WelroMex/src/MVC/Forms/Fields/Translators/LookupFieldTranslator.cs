/*
 * Translates a lookup field's posted values according to its lookup type. Multiple-select posts
 * one JSON array that is split into Values. Checkbox lookups pass every posted value through
 * unchanged. Drop-down, radio-button and text-box lookups keep one value in Value. Any other type
 * is logged and rejected with ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Util;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;
using Newtonsoft.Json.Linq;
using Serilog;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    internal class LookupFieldTranslator : MvcFieldValueTranslator<LookupField>
    {
        private readonly ILogger _logger;

        public LookupFieldTranslator(ILogger logger)
        {
            _logger = logger;
        }

        protected override IFieldResult<LookupField> Translate(string[] values, LookupField field)
        {
            _logger.Verbose("Field is {FieldType}. Matching", field.FieldType);

            switch (field.FieldType)
            {
                case LookupField.LookupType.MultipleSelect:
                    // One posted value is expected; more than one throws.
                    var value = values.SingleOrDefault();
                    var lookupValues = new List<string>();

                    //this will only be set if something was selected
                    if (!value.IsNullOrWhitespace())
                    {
                        _logger.Verbose("Converting Json Object");
                        //build up so we can add more in the future
                        var jsonArray = JArray.Parse(value);

                        // Each element's ToString is stored, so ["a","b"] gives Values "a" and
                        // "b". A nested object would be stored as its JSON text.
                        foreach (var jToken in jsonArray)
                        {
                            lookupValues.Add(jToken.ToString());
                        }
                    }

                    return new LookupFieldResult(field)
                    {
                        Values = lookupValues.ToArray()
                    };

                case LookupField.LookupType.CheckBox:
                    //if a value is not checked, the form wont send the field, or send empty perhaps, so if its not empty, its always true
                    return new LookupFieldResult(field)
                    {
                        Values = values
                    };

                case LookupField.LookupType.DropDown:
                case LookupField.LookupType.RadioButton:
                case LookupField.LookupType.TextBox:
                    _logger.Verbose("Getting first value");
                    // More than one posted value throws. A null or empty entry is stored as an
                    // empty string.
                    var receivedValue = values.SingleOrDefault();
                    var outValue = string.Empty;

                    if (!string.IsNullOrEmpty(receivedValue))
                    {
                        outValue = receivedValue;
                    }

                    return new LookupFieldResult(field)
                    {
                        Value = outValue
                    };


                default:
                    _logger.Warning("Field type {FieldType} is not supported", field.FieldType);
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
