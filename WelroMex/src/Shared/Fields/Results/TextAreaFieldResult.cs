/*
 * Text area result whose Value becomes a plain single metadata item under the field's name.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class TextAreaFieldResult : CustomFieldResultBase
	{
		public TextAreaFieldResult(CustomField field) : base(field)
		{
		}

		public override FieldTypes? Type => FieldTypes.TextArea;

		public string? Value { get; internal set; }
	}
}
