/*
 * Passes the field name and the raw posted values, even null or empty arrays, into an
 * UnknownFieldResult without parsing.
 */
using PriraTor.WebApps.Administration.Fields;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    internal class UnknownFieldTranslator : MvcFieldValueTranslator
    {
        public UnknownFieldTranslator()
        {
        }

        public override IFieldResult Translate(string[] values, Field field) =>
            new UnknownFieldResult(field.FieldName, values);
    }
}
