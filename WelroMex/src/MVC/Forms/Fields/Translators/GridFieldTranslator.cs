/*
 * Turns a grid field's single posted JSON array into rows of per-column results. Each cell goes to
 * the translator that the Locate delegate picks for that column's field. Translate parses the
 * array, GetRows walks each element, and GetColumns walks the field's configured columns, so cells
 * follow the field's column order rather than the JSON property order. Parse and row-building
 * failures are wrapped in MvcFieldTranslationException carrying the field and the raw input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;
using Newtonsoft.Json.Linq;
using Serilog;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    public class GridFieldTranslator : MvcFieldValueTranslator<GridField>
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Finds the translator for each column field; it is called once for every cell present in
        /// a row.
        /// </summary>
        private readonly Locate _locate;

        public GridFieldTranslator(ILogger logger, Locate locate)
        {
            _logger = logger;
            _locate = locate;
        }

        protected override IFieldResult<GridField> Translate(string[] values, GridField field)
        {
            _logger.Verbose("Loading in the single entry provided.");
            string first = values.Single();
            _logger.Verbose("Single value collected. Processing value as JSON object");

            // An empty string means a grid with no rows rather than an error.
            if (string.IsNullOrEmpty(first))
            {
                return new GridFieldResult(field)
                {
                    Rows = new GridFieldRow[0]
                };
            }

            JArray array;
            try
            {
                array = JArray.Parse(first);
                _logger.Verbose("Object successfully parsed");
            }
            catch (Exception e)
            {
                _logger.Debug("Provided object is not valid. Deserialisation failed");
                throw new MvcFieldTranslationException("Failed to recover JSON from grid field input", e, field, first);
            }

            // GetRows is lazy, so its exceptions only surface inside ToArray. That is why this try
            // wraps the ToArray call.
            try
            {
                return new GridFieldResult(field)
                {
                    Rows = GetRows(field, array).ToArray()
                };
            }
            catch (Exception e)
            {
                _logger.Debug("Caught exception in row construction. Wrapping");
                throw new MvcFieldTranslationException("Failed to create Grid result", e, field, first);
            }
        }

        private IEnumerable<GridFieldRow> GetRows(GridField field, JArray array)
        {
            _logger.Verbose("Iterating array tokens to collect grid rows");

            foreach (var token in array)
            {
                _logger.Verbose("{ToString}", token.ToString());
                // Each array element must be a JSON object; e.g. [{"a":"1"}, 5] fails at the
                // second element. This exception is thrown during ToArray in Translate, so it
                // becomes the inner exception of the "Failed to create Grid result" exception.
                if (!(token is JObject obj))
                {
                    _logger.Debug("Invalid token type. Throwing");
                    _logger.Verbose("Token type: {Type}", token.Type);

                    throw new MvcFieldTranslationException("Grid row is not serialised as a valid JSON object", field, token.ToString());
                }
                var rowResult = new GridFieldRow
                {
                    Columns = GetColumns(field, obj).ToArray()
                };
                yield return rowResult;
            }
        }

        private IEnumerable<IFieldResult> GetColumns(GridField field, JObject jObject)
        {
            foreach (var column in field.Columns)
            {
                // Columns are matched by FieldName. A column missing from the row object is logged
                // and skipped, so that row has fewer column results than the field has columns.
                var columnValue = jObject.Property(column.FieldName)?.Value;

                if (columnValue == null)
                {
                    _logger.Warning("Column value is missing from grid form value. Column: {FieldName}", column.FieldName);
                    continue;
                }

                // An array cell such as ["x","y"] is passed on as two separate values to the
                // column's translator.
                if (columnValue.Type == JTokenType.Array)
                {
                    var values = (columnValue as JArray)?.Values<string>() ?? Enumerable.Empty<string>();
                    yield return _locate(column).Translate(values.ToArray(), column);
                    continue;
                }

                // Any other token is read as one string and goes through the single-value
                // Translate overload, which wraps it in a one-element array.
                yield return _locate(column).Translate(columnValue.Value<string>(), column);
            }
        }
    }

}
