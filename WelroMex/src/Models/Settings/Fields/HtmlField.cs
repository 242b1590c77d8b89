/*
 * A static help block whose text and IsHtml flag are passed into the item metadata; it sets no
 * validation or CanEdit values.
 */
using WelroMex.Models.Shared;
using System.Web;

namespace WelroMex.Models.Settings.Fields
{
    public class HtmlField : Field
    {
        /// <summary>
        /// New instances start with placeholder help text and treat it as HTML until changed.
        /// </summary>
        public string Value { get; set; } = "Sample Help Field Text";
        public bool IsHtml { get; set; } = true;
        public override ItemMetaDataField ToItemMetaDataField()
        {
            var imdf = new ItemMetaDataField
            {
                DisplayName = DisplayName,
                FieldName = FieldName,
                DisplayOrder = DisplayOrder,
                ShowInSummary = ShowInSummary,
                FieldType = Helpers.FieldTypes.HtmlHelp,
                FieldValue = Value,
                IsHtml = IsHtml
            };
            return imdf;
        }
    }
}
