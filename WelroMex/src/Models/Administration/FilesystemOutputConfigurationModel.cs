/*
 * Defines the filesystem output configuration, with a fixed type id and a get-only item array, and
 * the abstract base for output file items, each reporting a type identifier.
 */
namespace WelroMex.Models.Administration
{
    public sealed class FilesystemOutputConfigurationModel : VueOutputConfigurationModel
    {
        public override string TypeId
        {
            get { return "PriraTor.OutputConfiguraiton.Filesystem"; }
        }

        public OutputFileItem[] Items { get; }
    }

    public abstract class OutputFileItem
    {
        public abstract string Type { get; }
    }
}
