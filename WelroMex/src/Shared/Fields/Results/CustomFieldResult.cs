/*
 * Custom field result that takes its Type from the field itself, so it accepts any custom field
 * type and holds one value or several.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public class CustomFieldResult : BaseFieldResult<CustomField>
	{
		public CustomFieldResult(CustomField field) : base(field)
		{
			Type = field.FieldType;
		}

		public FieldTypes Type { get; }

		public string? Value { get; internal set; }
		public string[]? Values { get; internal set; }
	}
}
