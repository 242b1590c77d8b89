/*
 * A field offering a list of move-to locations; its metadata carries the same Locations list and
 * is never mandatory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WelroMex.Models.Shared;

namespace WelroMex.Models.Settings.Fields
{
    public class MoveFileToField : Field
    {
        public MoveFileToField()
        {
        }

        public List<MoveFileLocation> Locations { get; set; }
        /// <summary>
        /// Updates the values of this field to match the values of an existing field
        /// </summary>
        /// <param name="existingField">the field to copy values from</param>
        /// <returns>This instance with updated values</returns>
        public MoveFileToField Update(MoveFileToField existingField)
        {
            // Copies only the base settings; Locations and ShowInSummary keep this instance's
            // values.
            FieldName = existingField.FieldName;
            DisplayName = existingField.DisplayName;
            DisplayOrder = existingField.DisplayOrder;
            ValidationMandatory = existingField.ValidationMandatory;
            ValidationRegex = existingField.ValidationRegex;
            ValidationRegexMessage = existingField.ValidationRegexMessage;
            return this;
        }

        public override ItemMetaDataField ToItemMetaDataField()
        {
            // Locations is passed as the same list reference, so changes made to it through the
            // metadata also show on this field; ValidationMandatory is forced false whatever this
            // field holds.
            return new ItemMetaDataField
            {
                DisplayName = this.DisplayName,
                FieldName = this.FieldName,
                CanEdit = true,
                FieldType = global::WelroMex.Helpers.FieldTypes.MoveFileTo,
                DisplayOrder = this.DisplayOrder,
                ShowInSummary = this.ShowInSummary,
                ValidationMandatory = false,
                Locations = Locations
            };
        }
    }
}
