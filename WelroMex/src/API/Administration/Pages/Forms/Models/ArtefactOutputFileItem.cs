/*
 * Output file item with artefact names and attachment options; its TypeId returns the artefact
 * string that OutputFileItemConverter maps back to this class.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public sealed class ArtefactOutputFileItem : OutputFileItem
    {
        public override string TypeId
        {
            get { return "PriraTor.OutputItem.Artefact"; }
        }

        public string[] Artefacts { get; set; }
        public bool Attachments { get; set; }
        public string AttachmentName { get; set; }
        public bool AttachmentMetadata { get; set; }
    }
}
