/*
 * Converts HTML fields between the API model and the web-app HtmlField. The IsHtml flag becomes a
 * render type, and the content is kept Base64-encoded on both sides.
 */
using AutoMapper;
using WelroMex.API.Administration.Shared.Fields.Models;
using PriraTor.WebApps.Util.Encoding;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class HtmlFieldConverter : ITypeConverter<PriraTor.WebApps.Administration.Fields.HtmlField, HtmlField>, ITypeConverter<HtmlField, PriraTor.WebApps.Administration.Fields.HtmlField>
    {
        public HtmlField Convert(PriraTor.WebApps.Administration.Fields.HtmlField field, HtmlField model, ResolutionContext context)
        {
            model = model ?? new HtmlField();

            model.Id = field.FieldName;
            model.Name = field.DisplayName;
            // Anything that is not HTML is shown as text.
            model.Display = field.IsHtml ? HtmlFieldRenderType.Html : HtmlFieldRenderType.Text;
            // Content already recognised as Base64 is passed through, and anything else is encoded
            // with ToHTMLBase64, so repeated conversions do not encode twice. Plain text that
            // happens to be valid Base64 is also left as it is.
            model.Content = field.Value.IsBase64() ? field.Value : field.Value.ToHTMLBase64();
            model.Disabled = field.Disabled;

            return model;
        }

        public PriraTor.WebApps.Administration.Fields.HtmlField Convert(HtmlField model, PriraTor.WebApps.Administration.Fields.HtmlField field, ResolutionContext context)
        {
            field = field ?? new PriraTor.WebApps.Administration.Fields.HtmlField();

            field.DisplayName = model.Name;
            field.FieldName = model.Id;
            // Only the Html render type sets IsHtml; every other value maps to false.
            field.IsHtml = model.Display == HtmlFieldRenderType.Html;
            field.Value = model.Content.IsBase64() ? model.Content : model.Content.ToHTMLBase64();
            field.Disabled = model.Disabled;

            return field;
        }
    }
}
