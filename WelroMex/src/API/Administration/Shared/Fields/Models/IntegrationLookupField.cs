/*
 * Lookup field tied to an integration configuration with display settings; Required defaults to
 * true, unlike IntegrationSearchField.
 */
using WelroMex.API.Administration.Integrations.Models;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
	public class IntegrationLookupField : Field
	{
		public const string TypeId = "integration-lookup";

		public override string Type { get; } = TypeId;

		public bool Required { get; set; } = true;

		public IntegrationLookupConfiguration Integration { get; set; }

		public IntegrationLookupDisplay Display { get; set; }
	}
}
