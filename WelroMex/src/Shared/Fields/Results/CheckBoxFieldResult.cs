/*
 * Checkbox result whose Values become one "value" child each inside a collection metadata item.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class CheckBoxFieldResult : CustomFieldResultBase
	{
		public CheckBoxFieldResult(CustomField field) : base(field)
		{
		}

		public override FieldTypes? Type => FieldTypes.Checkbox;

		public string[]? Values { get; internal set; }
	}
}
