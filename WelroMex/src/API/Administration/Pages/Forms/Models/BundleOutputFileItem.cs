/*
 * Output file item with no settings of its own; its TypeId is the bundle string that
 * OutputFileItemConverter recognises.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public sealed class BundleOutputFileItem : OutputFileItem
    {
        public override string TypeId
        {
            get { return "PriraTor.OutputItem.Bundle"; }
        }
    }
}
