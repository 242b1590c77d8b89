using System.Web;

namespace WelroMex.Models.Settings.Fields
{
    /// <summary>
    /// A fixed image shown on the page and identified by ImageId.
    /// </summary>
    public class ImageField : Field
    {
        public ImageField()
        {
        }

        public string ImageId { get; set; }

        /// <summary>
        /// Converts this field to an ItemMetaDataField to be saved as part of the item
        /// </summary>
        /// <returns>an ItemMetaDataField</returns>
        public override Shared.ItemMetaDataField ToItemMetaDataField()
        {
            var imdf = new Shared.ItemMetaDataField
            {
                DisplayName = this.DisplayName,
                FieldName = this.FieldName,
                CanEdit = false,
                FieldType = global::WelroMex.Helpers.FieldTypes.Image,
                DisplayOrder = this.DisplayOrder,
                ShowInSummary = this.ShowInSummary,
                ValidationMandatory = false,
                ImageId = ImageId
            };

            return imdf;
        }
    }
}
