/*
 * Drop-down result whose single Value becomes a plain single metadata item under the field's name.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class DropDownFieldResult : CustomFieldResultBase
	{
		public DropDownFieldResult(CustomField field) : base(field)
		{
		}

		public override FieldTypes? Type => FieldTypes.DropDown;

		public string? Value { get; internal set; }
	}
}
