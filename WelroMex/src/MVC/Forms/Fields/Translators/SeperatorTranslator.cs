/*
 * Separator fields carry no data, so Translate returns null for them. Only an absent value yields
 * the base class's EmptyResult.
 */
using PriraTor.WebApps.Administration.Fields;
using WelroMex.Shared.Fields;

namespace WelroMex.MVC.Forms.Fields.Translators
{
    public class SeperatorTranslator : MvcFieldValueTranslator<PageSeperator>
    {
        protected override IFieldResult<PageSeperator> Translate(string[] values, PageSeperator field)
        {
            return null;
        }
    }
}
