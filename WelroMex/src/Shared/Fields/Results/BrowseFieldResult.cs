/*
 * Holds a browse field's chosen value and display name; the converter always emits the name as a
 * "display" attribute.
 */
using PriraTor.WebApps.Administration.Fields.Integration;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class BrowseFieldResult : BaseFieldResult<BrowseField>
	{
		public BrowseFieldResult(BrowseField field) : base(field)
		{}

		public string? Value { get; internal set; }
		public string? DisplayName { get; internal set; }
	}
}
