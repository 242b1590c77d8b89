/*
 * Maps an HTML or text block between its stored HtmlField form and an editable model, and can also
 * build the model from posted form values. The stored FieldName becomes the model's FieldId and
 * DisplayName becomes FieldName, and ToDataObject swaps them back.
 */
using System.Collections.Specialized;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Shared.Fields;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelroMex.Models.Shared.Fields
{
    public class HtmlFieldModel : FieldModel<HtmlField>
    {
        public HtmlFieldModel(HtmlField html)
        {
            FieldId = html.FieldName;
            FieldName = html.DisplayName;
            IsHtml = html.IsHtml;
            Value = html.Value;
        }

        public HtmlFieldModel() { }

        public override Field ToDataObject()
        {
            return new HtmlField
            {
                DisplayName = FieldName,
                FieldName = FieldId,
                Value = Value,
                IsHtml = IsHtml
            };
        }

        public static HtmlFieldModel FromForm(NameValueCollection form)
        {
            // IsHtml stays false when the key is missing or is not "true" or "false", with case
            // ignored.
            bool.TryParse(form["HtmlField.IsHtml"], out bool isHtml);
            return new HtmlFieldModel
            {
                FieldId = form["HtmlField.FieldId"],
                FieldName = form["HtmlField.FieldName"],
                Value = form["HtmlField.Value"],
                IsHtml = isHtml
            };
        }

        public bool IsHtml { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Each access returns a new instance, so callers never share one mutable empty model.
        /// </summary>
        public static HtmlFieldModel Empty => new HtmlFieldModel();
    }
}
