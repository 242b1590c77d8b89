/*
 * Checkbox-type-checked date result: the converter prefers Value in short date format and falls
 * back to TextValue when Value is null.
 */
using System;
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class CustomDateFieldResult : CustomFieldResultBase
	{
		public CustomDateFieldResult(CustomField field) : base(field)
		{
		}

		public override FieldTypes? Type => FieldTypes.Date;

		public DateTime? Value { get; internal set; }

		public string? TextValue { get; internal set; }
	}
}
