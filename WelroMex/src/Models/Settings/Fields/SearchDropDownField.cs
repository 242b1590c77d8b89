/*
 * A query-backed field whose settings can be copied with Update but which throws
 * NotSupportedException when converted to item metadata.
 */
using System;
using System.Web;

namespace WelroMex.Models.Settings.Fields
{
    public class SearchDropDownField : Field
    {
        public string ProviderName { get; set; }

        public string ConnectionString { get; set; }

        public string Query { get; set; }

        /// <summary>
        /// Copies names, order and data-source settings; validation settings and ShowInSummary are
        /// not copied.
        /// </summary>
        public SearchDropDownField Update(SearchDropDownField existingField)
        {
            FieldName             = existingField.FieldName;
            DisplayName           = existingField.DisplayName;
            DisplayOrder          = existingField.DisplayOrder;
            ProviderName          = existingField.ProviderName;
            ConnectionString      = existingField.ConnectionString;
            Query                 = existingField.Query;

            return this;
        }

        public override Shared.ItemMetaDataField ToItemMetaDataField()
        {
            // A caller converting a list of fields must leave this type out, or this exception
            // propagates out of the conversion.
            throw new NotSupportedException();
        }
    }
}
