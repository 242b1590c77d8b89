/*
 * Turns the single posted value of a browse field into a result holding a value and a display
 * name. The base translator returns an EmptyResult when nothing is posted, so this method always
 * sees at least one entry. An empty string gives an empty Value and DisplayName. Any other string
 * is read as a JSON object.
 */
using System.Linq;
using PriraTor.WebApps.Administration.Fields.Integration;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;
using Newtonsoft.Json.Linq;
using Serilog;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    internal class BrowseFieldTranslator : MvcFieldValueTranslator<BrowseField>
    {
        private readonly ILogger _logger;
        public BrowseFieldTranslator(ILogger logger)
        {
            _logger = logger;
        }

        protected override IFieldResult<BrowseField> Translate(string[] values, BrowseField field)
        {
            _logger.Verbose("Using first value");
            // Single throws if more than one value is posted, so a browse field must post exactly
            // one.
            var value = values.Single();

            var outputValue = string.Empty;
            var outputName = string.Empty;

            _logger.Verbose("Converting Json Object");

            if (!string.IsNullOrEmpty(value))
            {
                //build up so we can add more in the future
                var o = JObject.Parse(value);

                // Both "value" and "display" are read; e.g. {"value":"42","display":"Item 42"}
                // gives Value "42" and DisplayName "Item 42".
                outputValue = o["value"].ToString();
                outputName = o["display"].ToString();
            }

            return new BrowseFieldResult(field)
            {
                Value = outputValue,
                DisplayName = outputName
            };
        }

    }
}
