/*
 * Copies the first posted value of an existing field straight into its result without parsing. Any
 * further posted values are ignored. The base class guarantees at least one value.
 */
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    internal class ExistingFieldTranslator : MvcFieldValueTranslator<ExistingField>
    {
        public ExistingFieldTranslator()
        {
        }

        protected override IFieldResult<ExistingField> Translate(string[] values, ExistingField field) =>
            new ExistingFieldResult(field)
            {
                Value = values.First()
            };
    }
}
