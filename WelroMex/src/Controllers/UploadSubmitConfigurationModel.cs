using System.Collections.Generic;
using WelroMex.WebAPI.Controllers;

namespace WelroMex.Controllers
{
    /// <inheritdoc />
    /// <summary>
    ///     A <see cref="T:WelroMex.Controllers.SubmitConfigurationModel" /> which uploads output to an integration
    /// </summary>
    public sealed class UploadSubmitConfigurationModel : SubmitConfigurationModel
    {
        /// <summary>
        /// Each subclass returns a fixed Type string, so the kind can be told apart once the model
        /// is serialized.
        /// </summary>
        public override string Type => "upload";

        /// <summary>
        ///     The integration instance to upload to
        /// </summary>
        public string Integration { get; set; }

        /// <summary>
        ///     A list of all valid integration instances
        /// </summary>
        public UploadIntegration[] Integrations { get; set; }

        /// <summary>
        ///     A list of all settings currently assigned to the upload settings
        /// </summary>
        public UploadSettingTemplate Settings { get; set; }

        /// <summary>
        ///     A list of all field types
        /// </summary>
        public IEnumerable<string> FieldTypes { get; set; }
    }
}
