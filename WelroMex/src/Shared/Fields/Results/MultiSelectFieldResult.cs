/*
 * Multi-select result whose Values become one "value" child each in a collection item.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class MultiSelectFieldResult : CustomFieldResultBase
	{
		public MultiSelectFieldResult(CustomField field) : base(field)
		{
		}

		public override FieldTypes? Type => FieldTypes.MultiSelect;

		public string[]? Values { get; internal set; }
	}
}
