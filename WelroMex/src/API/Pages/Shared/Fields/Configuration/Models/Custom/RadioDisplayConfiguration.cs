/*
 * Describes a radio custom field: collection metadata keyed by field name with single "value"
 * members, the offered choices, and one preselected value.
 */
using System;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom
{
	class RadioDisplayConfiguration : CustomFieldDisplayConfigurationBase
	{
		public RadioDisplayConfiguration(CustomField customField)
		{
			Metadata = new CollectionMetadataDefinition
			{
				Id = customField.FieldName,
				Member = new SingleMetadataDefinition()
				{
					Id = "value"
				}
			};
			// Falls back to splitting FieldValue on ';' when SelectionValues is null or empty;
			// "x;y" yields two options named and valued x and y.
			Values = customField.SelectionValues != null && customField.SelectionValues.Any()
				? customField.SelectionValues.Select(value => new SelectionValue(value.Name, value.Value))
					.ToArray()
				: customField.FieldValue.Split(';').Select(s => new SelectionValue(s)).ToArray();
			// Kept as one string because a radio group selects a single option.
			Selected = customField.DefaultValue;
			ReadOnly = customField.ReadOnly;
			Required = customField.ValidationMandatory;
		}

		public string Selected { get; set; }

		public SelectionValue[] Values { get; set; }
	}
}
