using System.Linq;
using System.Web;
using WelroMex.Models.Shared;

namespace WelroMex.Models.Settings.Fields
{
    /// <summary>
    /// A field that shows a value already present on the item as a text box.
    /// </summary>
    public class ExistingField : Field
    {
        public ExistingField()
        {
        }

        public bool CanEdit { get; set; }
        /// <summary>
        /// Updates the values of this field to match the values of an existing field
        /// </summary>
        /// <param name="existingField">the field to copy values from</param>
        /// <returns>This instance with updated values</returns>
        public ExistingField Update(ExistingField existingField)
        {
            FieldName = existingField.FieldName;
            DisplayName = existingField.DisplayName;
            DisplayOrder = existingField.DisplayOrder;
            ValidationMandatory = existingField.ValidationMandatory;
            ValidationRegex = existingField.ValidationRegex;
            ValidationRegexMessage = existingField.ValidationRegexMessage;
            CanEdit = existingField.CanEdit;
            return this;
        }

        /// <summary>
        /// Converts this field to an ItemMetaDataField to be saved as part of the item
        /// </summary>
        /// <returns>an ItemMetaDataField</returns>
        public override ItemMetaDataField ToItemMetaDataField()
        {
            return new ItemMetaDataField
            {
                DisplayName = this.DisplayName,
                FieldName = this.FieldName,
                CanEdit = this.CanEdit,
                FieldType = global::WelroMex.Helpers.FieldTypes.TextBox,
                DisplayOrder = this.DisplayOrder,
                ShowInSummary = this.ShowInSummary,
                ValidationMandatory = this.ValidationMandatory,
                ValidationRegex = this.ValidationRegex,
                ValidationRegexMessage = this.ValidationRegexMessage
            };
        }
    }
}
