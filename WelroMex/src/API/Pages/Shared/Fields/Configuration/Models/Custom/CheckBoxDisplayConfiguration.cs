/*
 * Builds the display settings for a checkbox custom field: collection metadata keyed by field name
 * with single "value" members, the offered choices, and a default that may hold several values.
 */
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom
{
	class CheckBoxDisplayConfiguration : CustomFieldDisplayConfigurationBase
	{
		public CheckBoxDisplayConfiguration(CustomField customField)
		{
			Metadata = new CollectionMetadataDefinition
			{
				Id = customField.FieldName,
				Member = new SingleMetadataDefinition()
				{
					Id = "value"
				}
			};
			// SelectionValues wins when it has entries; otherwise FieldValue is split on ';', each
			// part serving as both name and value, so "a;b" offers a and b.
			Values = customField.SelectionValues != null && customField.SelectionValues.Any()
				? customField.SelectionValues.Select(value => new SelectionValue(value.Name, value.Value))
					.ToArray()
				: customField.FieldValue.Split(';').Select(s => new SelectionValue(s)).ToArray();
			// A null DefaultValue leaves Selected null; "a;b" preselects both.
			Selected = customField.DefaultValue?.Split(';');
			ReadOnly = customField.ReadOnly;
			Required = customField.ValidationMandatory;
		}

		public string[] Selected { get; set; }

		public SelectionValue[] Values { get; set; }
	}
}
