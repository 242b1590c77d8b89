/*
 * Wraps a custom field's configuration, choosing a type-specific display object from the field
 * type and exposing that display's metadata as its own Metadata. Only the internal constructor
 * fills Display; the parameterless one leaves it null.
 */
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom
{
	public class CustomFieldConfiguration : FieldConfigurationBase
	{
		internal CustomFieldConfiguration(CustomField customField) : base(customField)
		{
			Display = createDisplay(customField);
		}

		public CustomFieldConfiguration() { }

		public CustomFieldDisplayConfigurationBase Display { get; set; }

		private CustomFieldDisplayConfigurationBase createDisplay(CustomField customField)
		{
			switch (customField.FieldType)
			{
				case FieldTypes.TextBox:
					return new TextBoxDisplayConfiguration(customField);
				case FieldTypes.DropDown:
					return new DropDownDisplayConfiguration(customField);
				case FieldTypes.Radio:
					return new RadioDisplayConfiguration(customField);
				case FieldTypes.Checkbox:
					return new CheckBoxDisplayConfiguration(customField);
				case FieldTypes.MultiSelect:
					return new MultiSelectDisplayConfiguration(customField);
				case FieldTypes.TextArea:
					return new TextAreaDisplayConfiguration(customField);
				case FieldTypes.Date:
					return new DateDisplayConfiguration(customField);
				// Any other field type gets no display object, and Metadata then returns null
				// through the null-conditional access.
				default:
					return null;
			}
		}

		public override MetadataDefinition Metadata => Display?.Metadata;
	}
}
