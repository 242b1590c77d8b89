/*
 * A field whose options come from a query against a named provider and connection string. Update
 * copies another lookup field's settings onto this one. ToItemMetaDataField builds item metadata,
 * records the placeholders found in the query and maps the admin lookup style to a concrete field
 * type.
 */
using System.Linq;
using System.Web;
using WelroMex.Models.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelroMex.Models.Settings.Fields
{
    public class LookupField : Field
    {
        public LookupField()
        {
        }

        /// <summary>
        /// Sets the name, display text, style and data-source settings in one call; DisplayOrder
        /// still gets int.MaxValue from the base constructor.
        /// </summary>
        public LookupField(string fieldName, string displayName, global::WelroMex.Helpers.LookupFieldTypesForAdmin fieldType, string providerName, string connectionString, string query)
        {
            FieldName = fieldName;
            DisplayName = displayName;
            FieldType = fieldType;
            ProviderName = providerName;
            ConnectionString = connectionString;
            Query = query;
        }

        public global::WelroMex.Helpers.LookupFieldTypesForAdmin FieldType { get; set; }

        public string ProviderName { get; set; }

        public string ConnectionString { get; set; }

        public string Query { get; set; }
        /// <summary>
        /// Updates the values of this field to match the values of an existing field
        /// </summary>
        /// <param name="existingField">the field to copy values from</param>
        /// <returns>This instance with updated values</returns>
        public LookupField Update(LookupField existingField)
        {
            // Copies every setting except ShowInSummary, which keeps this instance's value.
            FieldName = existingField.FieldName;
            DisplayName = existingField.DisplayName;
            DisplayOrder = existingField.DisplayOrder;
            ValidationMandatory = existingField.ValidationMandatory;
            ValidationRegex = existingField.ValidationRegex;
            ValidationRegexMessage = existingField.ValidationRegexMessage;
            FieldType = existingField.FieldType;

            ProviderName = existingField.ProviderName;
            ConnectionString = existingField.ConnectionString;
            Query = existingField.Query;

            return this;
        }

        /// <summary>
        /// Converts this field to an ItemMetaDataField to be saved as part of the item
        /// </summary>
        /// <returns>an ItemMetaDataField</returns>
        public override Shared.ItemMetaDataField ToItemMetaDataField()
        {
            var imdf = new Shared.ItemMetaDataField();
            imdf.ShowInSummary = ShowInSummary;
            imdf.DisplayName = this.DisplayName;
            imdf.FieldName = this.FieldName;
            imdf.DisplayOrder = this.DisplayOrder;
            imdf.CanEdit = true;

            // Joins the placeholder names found in Query with semicolons, so two placeholders a
            // and b give "a;b" and none give an empty string; the query text itself is not copied
            // into the metadata.
            imdf.PlaceholderField = string.Join(";", Helpers.GetPlaceholdersInString(this.Query));
            imdf.ValidationMandatory = ValidationMandatory;
            imdf.ValidationRegex = ValidationRegex;
            imdf.ValidationRegexMessage = ValidationRegexMessage;

            // Maps each of the five admin lookup styles to its matching lookup field type; the
            // checks are independent, and a value that matches none leaves FieldType at
            // ItemMetaDataField's default.
            if (FieldType == global::WelroMex.Helpers.LookupFieldTypesForAdmin.DropDown)
                imdf.FieldType = global::WelroMex.Helpers.FieldTypes.LookupDropDown;
            if (FieldType == global::WelroMex.Helpers.LookupFieldTypesForAdmin.CheckBoxes)
                imdf.FieldType = global::WelroMex.Helpers.FieldTypes.LookupCheckBoxes;
            if (FieldType == global::WelroMex.Helpers.LookupFieldTypesForAdmin.MultiSelect)
                imdf.FieldType = global::WelroMex.Helpers.FieldTypes.LookupMultiSelect;
            if (FieldType == global::WelroMex.Helpers.LookupFieldTypesForAdmin.RadioButtons)
                imdf.FieldType = global::WelroMex.Helpers.FieldTypes.LookupRadioButtons;
            if (FieldType == global::WelroMex.Helpers.LookupFieldTypesForAdmin.TextBox)
                imdf.FieldType = global::WelroMex.Helpers.FieldTypes.LookupTextBox;
            return imdf;
        }
    }
}
