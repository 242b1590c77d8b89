/*
 * Output file item for metadata, with a fixed type id and get-only History and Info flags.
 */
namespace WelroMex.Models.Administration
{
    public sealed class MetadataOutputFileItem : OutputFileItem
    {
        public override string Type
        {
            get { return "PriraTor.OutputItem.Metadata"; }
        }

        public bool History { get; }
        public bool Info { get; }
    }
}
