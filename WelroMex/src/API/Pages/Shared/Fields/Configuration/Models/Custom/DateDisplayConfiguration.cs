/*
 * Describes a date custom field's display: one single-value metadata entry keyed by the field
 * name, plus mandatory and read-only flags.
 */
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom
{
	public class DateDisplayConfiguration : CustomFieldDisplayConfigurationBase
	{
		internal DateDisplayConfiguration(CustomField customField)
		{
			Metadata = new SingleMetadataDefinition()
			{
				Id = customField.FieldName
			};
			Required = customField.ValidationMandatory;
			ReadOnly = customField.ReadOnly;
		}
	}
}
