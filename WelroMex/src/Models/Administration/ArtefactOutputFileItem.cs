/*
 * Output file item whose Type is the fixed artefact identifier.
 */
namespace WelroMex.Models.Administration
{
    public sealed class ArtefactOutputFileItem : OutputFileItem
    {
        public override string Type
        {
            get { return "PriraTor.OutputItem.Artefact"; }
        }
    }
}
