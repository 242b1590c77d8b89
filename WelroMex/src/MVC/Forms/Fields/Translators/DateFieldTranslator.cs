/*
 * Parses the single posted date string with the field's configured Format and returns both the
 * parsed DateTime and a text form. On success the text is replaced by the round-trip "o" form.
 * When parsing fails or the input is blank, Value stays null and the raw posted text is kept as
 * TextValue.
 */
using System;
using System.Globalization;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;
using Serilog;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    public class DateFieldTranslator : MvcFieldValueTranslator<DateField>
    {
        private readonly ILogger _logger;

        public DateFieldTranslator(ILogger logger)
        {
            _logger = logger;
        }

        protected override IFieldResult<DateField> Translate(string[] values, DateField field)
        {
            _logger.Verbose("Field is {FieldType}. Matching", field.FieldType);

            // Translate inbound value
            var inValue = values.Single();

            DateTime? formValue = null;
            if (!string.IsNullOrWhiteSpace(inValue))
            {
                // Same format is configured for input and output
                var parseFormat = field.Format.Replace('m', 'M');

                _logger.Debug("Attempting to parse Date value " + inValue + " using culture " +
                              CultureInfo.CurrentCulture.Name + " with format " + field.Format);

                // Parsing uses the invariant culture and requires the whole input to match the
                // format exactly, even though the log line above reports the current culture.
                if (DateTime.TryParseExact(inValue, parseFormat,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var value))
                {
                    formValue = value;
                }

                if (formValue.HasValue)
                {
                    // Rebuilding from Ticks yields DateTimeKind.Unspecified, so the "o" text has
                    // no time-zone suffix.
                    var dateToTicks = formValue.Value.Ticks;
                    inValue = new DateTime(dateToTicks).ToString("o");
                }
            }

            return new DateFieldResult(field)
            {
                Value = formValue,
                TextValue = inValue,
            };
        }
    }
}
