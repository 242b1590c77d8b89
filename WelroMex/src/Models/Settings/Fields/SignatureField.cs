/*
 * A signature field whose metadata is always editable and whose mandatory flag comes from
 * Required.
 */
using System.Web;

namespace WelroMex.Models.Settings.Fields
{
    public class SignatureField : Field
    {
        public SignatureField()
        {
        }

        public override Shared.ItemMetaDataField ToItemMetaDataField()
        {
            // ValidationMandatory is taken from Required, not from the inherited
            // ValidationMandatory, and HelpText is not passed on.
            return new Shared.ItemMetaDataField
            {
                ShowInSummary = ShowInSummary,
                DisplayName = DisplayName,
                FieldName = FieldName,
                DisplayOrder = DisplayOrder,
                FieldType = WelroMex.Helpers.FieldTypes.Signature,
                CanEdit = true,
                ValidationMandatory = Required
            };
        }

        public bool Required { get; set; }
        public string HelpText { get; set; }
    }
}
