/*
 * Translates a find field's single posted value into a result with Value and DisplayName. Null,
 * empty or whitespace-only input leaves both empty. Any other text is parsed as a JSON object.
 */
using System.Linq;
using PriraTor.WebApps.Administration.Fields.Integration;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;
using PriraTor.WebApps.Util;
using Newtonsoft.Json.Linq;
using Serilog;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    internal class FindFieldTranslator : MvcFieldValueTranslator<IntegrationFindField>
    {
        private readonly ILogger _logger;

        public FindFieldTranslator(ILogger logger)
        {
            _logger = logger;
        }

        protected override IFieldResult<IntegrationFindField> Translate(string[] values, IntegrationFindField field)
        {
            _logger.Verbose("Using first value");
            // SingleOrDefault still throws when more than one value is posted.
            var value = values.SingleOrDefault();

            var outputValue = string.Empty;
            var outputName = string.Empty;

            _logger.Verbose("Converting Json Object");

            if (!value.IsNullOrWhitespace())
            {
                //build up so we can add more in the future
                var o = JObject.Parse(value);

                // For example {"value":"X","display":"Y"} gives Value "X" and DisplayName "Y".
                outputValue = o["value"].ToString();
                outputName = o["display"].ToString();
            }

            return new IntegrationFindFieldResult(field)
            {
                Value = outputValue,
                DisplayName = outputName
            };
        }

    }
}
