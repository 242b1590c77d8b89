/*
 * Converts the one posted value of a connector search field into a result with Value and
 * DisplayName. Both stay empty when the posted string is empty. Otherwise the string is parsed as
 * a JSON object and its "value" and "display" properties are copied across.
 */
using System.Linq;
using PriraTor.WebApps.Administration.Fields.Integration;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;
using Newtonsoft.Json.Linq;
using Serilog;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    internal class ConnectorSearchFieldTranslator : MvcFieldValueTranslator<ConnectorSearchField>
    {
        private readonly ILogger _logger;

        public ConnectorSearchFieldTranslator(ILogger logger)
        {
            _logger = logger;
        }

        protected override IFieldResult<ConnectorSearchField> Translate(string[] values, ConnectorSearchField field)
        {
            _logger.Verbose("Using first value");
            // Exactly one value is expected; a second posted value makes Single throw.
            var value = values.Single();

            var outputValue = string.Empty;
            var outputName = string.Empty;

            _logger.Verbose("Converting Json Object");

            if (!string.IsNullOrEmpty(value))
            {
                //build up so we can add more in the future
                var o = JObject.Parse(value);

                // For example {"value":"A1","display":"Alpha"} gives Value "A1" and DisplayName
                // "Alpha".
                outputValue = o["value"].ToString();
                outputName = o["display"].ToString();
            }

            return new ConnectorSearchFieldResult(field)
            {
                Value = outputValue,
                DisplayName = outputName
            };
        }
    }
}
