/*
 * Describes a text-area custom field's display: single-value metadata keyed by the field name,
 * plus mandatory and read-only flags.
 */
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom
{
	public class TextAreaDisplayConfiguration : CustomFieldDisplayConfigurationBase
	{
		internal TextAreaDisplayConfiguration(CustomField customField)
		{
			Metadata = new SingleMetadataDefinition()
			{
				Id = customField.FieldName
			};
			Required = customField.ValidationMandatory;
			ReadOnly = customField.ReadOnly;
		}

		public long? MaxCharacters { get; }
	}
}
