/*
 * Reads an upload field's single posted value as a JSON array and stores each element as a string
 * in the result's Files. A blank or whitespace-only value gives an empty file list.
 */
using System;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;
using Newtonsoft.Json.Linq;
using Serilog;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    internal class UploadFieldTranslator : MvcFieldValueTranslator<UploadField>
    {
        private readonly ILogger _logger;

        public UploadFieldTranslator(ILogger logger)
        {
            _logger = logger;
        }

        protected override IFieldResult<UploadField> Translate(string[] values, UploadField field)
        {
            _logger.Verbose("Getting first value");
            // Exactly one value is expected; Single throws on more.
            var json = values.Single();

            _logger.Verbose("Parsing recovered value from JSON Array");
            var jsonArray = string.IsNullOrWhiteSpace(json)
                ? new JArray()
                : (JArray.Parse(json) ?? throw new ArgumentException("Value was not a valid JSON array", nameof(values)));

            return new UploadFieldResult(field)
            {
                Files = jsonArray.Select(t => t.Value<string>()).ToArray()
            };
        }
    }
}
