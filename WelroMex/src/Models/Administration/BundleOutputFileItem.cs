/*
 * Output file item whose Type is the fixed bundle identifier.
 */
namespace WelroMex.Models.Administration
{
    public sealed class BundleOutputFileItem : OutputFileItem
    {
        public override string Type
        {
            get { return "PriraTor.OutputItem.Bundle"; }
        }
    }
}
