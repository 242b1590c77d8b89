using Newtonsoft.Json;

namespace WelroMex.API.Administration.Pages.Forms.Models
{
    /// <summary>
    /// Destination that writes output into a directory.
    /// </summary>
    public sealed class FilesystemDestination : Destination
    {
        public override string TypeId
        {
            get { return "PriraTor.OutputConfiguration.Filesystem"; }
        }
        public string OutputDirectory { get; set; }

        /// <summary>
        /// Hides the base Items; each element is read through OutputFileItemConverter.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(OutputFileItemConverter))]
        public new OutputFileItem[] Items { get; set; }
    }
}
