/*
 * Describes a drop-down custom field: collection metadata keyed by field name with single "value"
 * members, the offered choices, and one preselected value.
 */
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom
{
	class DropDownDisplayConfiguration : CustomFieldDisplayConfigurationBase
	{
		public DropDownDisplayConfiguration(CustomField customField)
		{
			Metadata = new CollectionMetadataDefinition
			{
				Id = customField.FieldName,
				Member = new SingleMetadataDefinition()
				{
					Id = "value"
				}
			};
			// Choices come from SelectionValues when it has entries; otherwise FieldValue is split
			// on ';', so "x;y" offers x and y, each with name equal to value.
			Values = customField.SelectionValues != null && customField.SelectionValues.Any()
				? customField.SelectionValues.Select(value => new SelectionValue(value.Name, value.Value))
					.ToArray()
				: customField.FieldValue.Split(';').Select(s => new SelectionValue(s)).ToArray();
			// DefaultValue is taken whole, not split, since only one entry can be preselected.
			Selected = customField.DefaultValue;
			Required = customField.ValidationMandatory;
			ReadOnly = customField.ReadOnly;
		}

		public string Selected { get; set; }

		public SelectionValue[] Values { get; set; }
	}
}
