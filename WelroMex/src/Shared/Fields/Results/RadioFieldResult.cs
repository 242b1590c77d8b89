/*
 * Radio result whose single selected Value becomes a plain single metadata item.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class RadioFieldResult : CustomFieldResultBase
	{
		public RadioFieldResult(CustomField field) : base(field)
		{
		}

		public override FieldTypes? Type => FieldTypes.Radio;

		public string? Value { get; internal set; }
	}
}
