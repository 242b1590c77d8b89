/*
 * Reads one posted connector lookup value as a JSON object with "key" and "value" properties and
 * maps them onto the result. Unusable input is logged and turned into a null result instead of an
 * exception. That covers an empty or null entry, text that is not JSON, and an object lacking
 * either property.
 */
using System.Linq;
using PriraTor.WebApps.Administration.Fields.Integration;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    public class ConnectorLookupFieldTranslator : MvcFieldValueTranslator<ConnectorLookupField>
    {
        private readonly ILogger _logger;

        public ConnectorLookupFieldTranslator(ILogger logger)
        {
            _logger = logger;
        }

        protected override IFieldResult<ConnectorLookupField> Translate(string[] values, ConnectorLookupField field)
        {
            // At least one entry is guaranteed by the base class; more than one still makes
            // SingleOrDefault throw.
            var value = values.SingleOrDefault();
            _logger.Verbose("Using first value {value}", value);

            if (string.IsNullOrEmpty(value))
            {
                _logger.Debug("Value is null, or not provided. Returning null result");
                return null;
            }

            _logger.Verbose("Converting Json Object");

            //build up so we can add more in the future
            JObject o;
            try
            {
                o = JObject.Parse(value);
            }
            catch (JsonReaderException e)
            {
                _logger.Error(e, "Failed to deserialise input value. Returning empty result");
                return null;
            }

            // Both properties must be present. The names shift on the way:
            // {"key":"7","value":"Seven"} gives Value "7" and Display "Seven".
            if (!o.ContainsKey("key") || !o.ContainsKey("value"))
            {
                _logger.Warning("Malformed integration lookup value. Returning null");
                return null;
            }

            return new ConnectorLookupFieldResult(field)
            {
                Value = o["key"]?.ToString(),
                Display = o["value"]?.ToString(),
            };
        }
    }
}
