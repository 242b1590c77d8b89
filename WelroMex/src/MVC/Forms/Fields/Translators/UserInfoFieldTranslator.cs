/*
 * Copies the single posted user-info value into the result, turning null or empty input into an
 * empty string. Both branches build the same result type. They differ only in whether the posted
 * text or string.Empty is stored. Single throws if more than one value is posted.
 */
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;
using Serilog;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    internal class UserInfoFieldTranslator : MvcFieldValueTranslator<UserInfoField>
    {
        private readonly ILogger _logger;
        public UserInfoFieldTranslator(ILogger logger)
        {
            _logger = logger;
        }

        protected override IFieldResult<UserInfoField> Translate(string[] values, UserInfoField field)
        {
            _logger.Verbose("Getting first value");
            var value = values.Single();

            var outputValue = string.Empty;

            if (string.IsNullOrEmpty(value))
            {
                return new UserInfoFieldResult(field)
                {
                    Value = outputValue
                };
            }

            outputValue = value;

            return new UserInfoFieldResult(field)
            {
                Value = outputValue
            };
        }

    }
}
