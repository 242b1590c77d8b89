/*
 * Image fields get no result from posted values: Translate returns null for any input. Only an
 * absent value still yields the base class's EmptyResult.
 */
using System.Net.Http;
using System.Web;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.Shared.Fields;
using WelroMex.Shared.Fields.Results;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    public class ImageFieldTranslator : MvcFieldValueTranslator<ImageField>
    {
        protected override IFieldResult<ImageField> Translate(string[] values, ImageField field)
        {
            return null;
        }
    }
}
