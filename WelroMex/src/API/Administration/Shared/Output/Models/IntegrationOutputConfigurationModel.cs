/*
 * Output sent through an integration's upload settings; its type string is upload, which is the
 * value the output converter matches.
 */
using WelroMex.API.Administration.Integrations.Models;

namespace WelroMex.API.Administration.Shared.Output.Models
{
	public sealed class IntegrationOutputConfigurationModel : OutputConfigurationModel
	{
		public const string TypeId = "upload";

		public override string Type => IntegrationOutputConfigurationModel.TypeId;

		public UploadSettingsModel Integration { get; set; }
	}
}
