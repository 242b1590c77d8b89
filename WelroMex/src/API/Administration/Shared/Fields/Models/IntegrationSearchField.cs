/*
 * Search field that names its integration by id and holds a search configuration; Required
 * defaults to false.
 */
using WelroMex.API.Administration.Integrations.Models;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
	public class IntegrationSearchField : Field
	{
		public const string TypeId = "integration-search";

		public override string Type => TypeId;

		public bool Required { get; set; }

		public string IntegrationId { get; set; }

		public IntegrationSearchConfiguration Integration { get; set; }
	}
}
