/*
 * PDF artefact generator model with a fixed type id and the AppendAttachemnts flag.
 */
namespace WelroMex.Models.Administration
{
    public sealed class PdfArtefactGeneratorModel : VueArtefactGeneratorModel
    {
        public override string TypeId
        {
            get { return "PriraTor.ArtefactGenerator.Pdf"; }
        }

        public bool AppendAttachemnts { get; set; }
    }
}
