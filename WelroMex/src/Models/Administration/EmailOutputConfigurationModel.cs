/*
 * Email output configuration with a fixed type id and output file items settable only inside this
 * assembly.
 */
namespace WelroMex.Models.Administration
{
    public sealed class EmailOutputConfigurationModel : VueOutputConfigurationModel
    {
        public override string TypeId
        {
            get { return "PriraTor.OutputConfiguration.Email"; }
        }

        public OutputFileItem[] Items { get; internal set; }
    }
}
