/*
 * PDF artefact generator options; its TypeId string is the one GeneratedConverter maps to this
 * class.
 */
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public sealed class PdfGeneratorModel : Generated
    {
        public bool AppendAttachments { get; set; }
        public bool AppendUnmatchedMetadata { get; set; }
        
        public override string TypeId
        {
            get { return "PriraTor.ArtefactGenerator.Pdf"; }
        }
    }
}
