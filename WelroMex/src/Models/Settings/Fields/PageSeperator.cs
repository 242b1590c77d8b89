/*
 * A field with an Optional flag and help text whose conversion returns null, so callers must
 * expect no metadata for it.
 */
using System.Web;

namespace WelroMex.Models.Settings.Fields
{
    public class PageSeperator : Field
    {
        public override Models.Shared.ItemMetaDataField ToItemMetaDataField()
        {
            return null;
        }

        public bool Optional { get; set; }
        public string HelpText { get; set; }
    }
}
