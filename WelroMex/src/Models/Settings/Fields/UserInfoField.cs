/*
 * A field whose metadata carries only summary, name, display text and order, with the UserInfo
 * field type.
 */
using System.Web;

namespace WelroMex.Models.Settings.Fields
{
    public class UserInfoField : Field
    {
        public UserInfoField()
        {
        }

        public override Shared.ItemMetaDataField ToItemMetaDataField()
        {
            // CanEdit and the validation values are not set, so they keep ItemMetaDataField's
            // defaults.
            return new Shared.ItemMetaDataField
            {
                ShowInSummary = this.ShowInSummary,
                DisplayName = this.DisplayName,
                FieldName = this.FieldName,
                DisplayOrder = this.DisplayOrder,
                FieldType = WelroMex.Helpers.FieldTypes.UserInfo
            };
        }
    }
}
