/*
 * Turns an administration field into its API configuration: a CustomField becomes a
 * CustomFieldConfiguration, and any other field becomes an UnknownFieldConfiguration.
 */
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom;

namespace WelroMex.API.Pages.Shared.Fields.Configuration
{
	class FieldConfigurationFactory : IFieldConfigurationFactory
	{
		public FieldConfigurationBase Create(Field field)
		{
			var customField = field as CustomField;

			return customField != null
				? (FieldConfigurationBase)new CustomFieldConfiguration(customField)
				: new UnknownFieldConfiguration(field);
		}
	}
}
