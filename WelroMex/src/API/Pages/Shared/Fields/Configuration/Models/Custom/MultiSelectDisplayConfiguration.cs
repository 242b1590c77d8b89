/*
 * Describes a multi-select custom field: collection metadata keyed by field name with single
 * "value" members, the offered choices, and several preselected values.
 */
using System;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom
{
	public class MultiSelectDisplayConfiguration : CustomFieldDisplayConfigurationBase
	{
		internal MultiSelectDisplayConfiguration(CustomField customField)
		{
			Metadata = new CollectionMetadataDefinition()
			{
				Id = customField.FieldName,
				Member = new SingleMetadataDefinition()
				{
					Id = "value"
				}
			};
			// SelectionValues is used when it has entries; otherwise FieldValue is split on ';',
			// giving each part the same name and value.
			Values = customField.SelectionValues != null && customField.SelectionValues.Any()
				? customField.SelectionValues.Select(value => new SelectionValue(value.Name, value.Value))
					.ToArray()
				: customField.FieldValue.Split(';').Select(s => new SelectionValue(s)).ToArray();
			// "a;c" preselects a and c; a null DefaultValue leaves Selected null.
			Selected = customField.DefaultValue?.Split(';');
			ReadOnly = customField.ReadOnly;
			Required = customField.ValidationMandatory;
		}

		public string[] Selected { get; set; }

		public SelectionValue[] Values { get; set; }
	}
}
