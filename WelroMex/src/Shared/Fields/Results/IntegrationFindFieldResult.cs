/*
 * Holds an integration find's chosen value and display name; the converter emits the name as a
 * "display" attribute.
 */
using PriraTor.WebApps.Administration.Fields.Integration;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class IntegrationFindFieldResult : BaseFieldResult<IntegrationFindField>
	{
		public IntegrationFindFieldResult(IntegrationFindField field) : base(field)
		{ }

		public string? Value { get; internal set; }
		public string? DisplayName { get; internal set; }
	}
}
