/*
 * Describes a text-box custom field: single-value metadata keyed by field name, a validation regex
 * with its message, and mandatory and read-only flags.
 */
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom
{
	public class TextBoxDisplayConfiguration : CustomFieldDisplayConfigurationBase
	{
		internal TextBoxDisplayConfiguration(CustomField customField)
		{
			Metadata = new SingleMetadataDefinition()
			{
				Id = customField.FieldName
			};
			// The pattern and message are passed through as given; nothing here checks the regex.
			Validation = customField.ValidationRegex;
			ValidationMessage = customField.ValidationRegexMessage;
			Required = customField.ValidationMandatory;
			ReadOnly = customField.ReadOnly;
		}

		public string ValidationMessage { get; set; }

		public string Validation { get; set; }
	}
}
