/*
 * Ignores whatever was posted and always answers with an EmptyResult keyed by the field name, for
 * any field type.
 */
using PriraTor.WebApps.Administration.Fields;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    public class NoOpFieldTranslator : MvcFieldValueTranslator
    {
        public override IFieldResult Translate(string[] values, Field field) => new EmptyResult(field.FieldName);
    }
}
