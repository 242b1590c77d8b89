/*
 * Text box result whose Value becomes a plain single metadata item under the field's name.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class TextBoxFieldResult : CustomFieldResultBase
	{
		public TextBoxFieldResult(CustomField field) : base(field)
		{
		}

		public override FieldTypes? Type => FieldTypes.TextBox;

		public string? Value { get; internal set; }
	}
}
