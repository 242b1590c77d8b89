/*
 * Output file item carrying History and Info flags, identified by the metadata TypeId string.
 */
namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public sealed class MetadataOutputFileItem : OutputFileItem
    {
        public override string TypeId
        {
            get { return "PriraTor.OutputItem.Metadata"; }
        }

        public bool History { get; set; }
        public bool Info { get; set; }
    }
}
