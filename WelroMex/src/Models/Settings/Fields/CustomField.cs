/*
 * A free-form field whose type, value and default are set by the admin. Update copies another
 * field's settings onto this one, and ToItemMetaDataField builds the item's metadata entry,
 * resolving DefaultValue through a filter helper with the current user in its context to get the
 * initial selected value.
 */
using System.Linq;
using System.Web;
using WelroMex.Models.Shared;
using WelroMex.Util.Filter.Configuration;
using WelroMex.Util.Filter.Data;
using WelroMex.Util.Filter.Runtime;

namespace WelroMex.Models.Settings.Fields
{
    public class CustomField : Field
    {
        public CustomField()
        {
        }

        public global::WelroMex.Helpers.FieldTypes FieldType { get; set; }

        public string FieldValue { get; set; }

        public string DefaultValue { get; set; }

        /// <summary>
        /// Updates the values of this field to match the values of an existing field
        /// </summary>
        /// <param name="existingField">the field to copy values from</param>
        /// <returns>This instance with updated values</returns>
        public CustomField Update(CustomField existingField)
        {
            // DefaultValue and ShowInSummary are not copied, so they keep this instance's values.
            FieldName = existingField.FieldName;
            DisplayName = existingField.DisplayName;
            DisplayOrder = existingField.DisplayOrder;
            ValidationMandatory = existingField.ValidationMandatory;
            ValidationRegex = existingField.ValidationRegex;
            ValidationRegexMessage = existingField.ValidationRegexMessage;
            FieldType = existingField.FieldType;
            FieldValue = existingField.FieldValue;

            return this;
        }

        /// <summary>
        /// Converts this field to an ItemMetaDataField to be saved as part of the item
        /// </summary>
        /// <returns>an ItemMetaDataField</returns>
        public override ItemMetaDataField ToItemMetaDataField()
        {
            // SelectedValue runs DefaultValue through a FilterHelper whose context has a "user"
            // member built from Thread.CurrentPrincipal and waits with GetAwaiter().GetResult(),
            // so the call blocks until processing ends and any exception from it is thrown here
            // unwrapped. FieldValue carries the configured value, while SelectedValue carries the
            // processed default.
            var imdf = new ItemMetaDataField
            {
                DisplayName = this.DisplayName,
                FieldName = this.FieldName,
                FieldType = this.FieldType,
                FieldValue = this.FieldValue,
                DisplayOrder = this.DisplayOrder,
                CanEdit = true,
                ShowInSummary = this.ShowInSummary,
                ValidationMandatory = this.ValidationMandatory,
                ValidationRegex = this.ValidationRegex,
                ValidationRegexMessage = this.ValidationRegexMessage,
                SelectedValue = new FilterHelper(
                        new FilterContextBuilderFactory().Default()
                            .AddMember(new UserInfoMember("user", System.Threading.Thread.CurrentPrincipal))
                            .Build()).Process(DefaultValue)
                        .GetAwaiter()
                        .GetResult()
            };
            

            return imdf;
        }
    }
}
