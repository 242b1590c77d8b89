/*
 * Lookup result: with Values null it is single-valued using Value and DisplayName, otherwise
 * Values becomes a collection.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class LookupFieldResult : BaseFieldResult<LookupField>
	{
		public LookupFieldResult(LookupField field) : base(field)
		{ }

		public string? Value { get; internal set; }
		public string[]? Values { get; internal set; }
		public string? DisplayName { get; internal set; }
	}
}
