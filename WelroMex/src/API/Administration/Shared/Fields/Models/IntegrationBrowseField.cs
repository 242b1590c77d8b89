/*
 * Browse field that names its integration by IntegrationId and holds its browse configuration.
 */
using WelroMex.API.Administration.Integrations.Models;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
	public class IntegrationBrowseField : Field
	{
		public const string TypeId = "integration-browse";

		public override string Type { get; } = TypeId;

		public string IntegrationId { get; set; }

		public IntegrationBrowseConfiguration Integration { get; set; }
	}
}
