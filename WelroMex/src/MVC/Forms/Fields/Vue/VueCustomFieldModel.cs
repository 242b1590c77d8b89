/*
 * Builds the serializable client-side description of a custom field from a CustomField. It copies
 * the field's validation, default and inline-display settings, and turns either its selection list
 * or its semicolon-separated value string into an array of name/value options. The field type is
 * translated into a control-type string, and ExistingValue and DefaultValue can be filled in
 * afterwards by VueHelper.ApplyMetadata.
 */
using System.Linq;
using System.Runtime.Serialization;
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.MVC.Forms.Fields.Vue
{
	[DataContract]
	internal class VueCustomFieldModel : VueFieldModel
	{
		public VueCustomFieldModel(CustomField field)
			: base(field)
		{
			Type = "custom";
			Required = field.ValidationMandatory;
			ValidationRegex = field.ValidationRegex;
			DefaultValue = field.DefaultValue;
			OverwriteExistingWithDefault = field.OverwriteExistingWithDefault;
			DisplayInline = field.DisplayInline;
			InlineColumns = field.InlineColumns;
			ValidationMessage = field.ValidationMessage;
			ValidationRegexMessage = field.ValidationRegexMessage;
			// Values keeps the raw FieldValue only when the field has no selection list; with a
			// non-empty list it is null, so the list below is used instead.
			Values = field.SelectionValues?.Any() ?? false ? null : field.FieldValue;
			// Selection-list entries fall back to their name when Value is null. Without a list,
			// Values is split on ';', so "Red;Blue" gives two options whose name and value are
			// "Red" and "Blue". When both are absent, SelectionValues stays null.
			SelectionValues = (field.SelectionValues?.Any() ?? false ? field.SelectionValues.Select(value => new SelectionValue() {Name = value.Name, Value = value.Value ?? value.Name}).ToArray() : null) ??
							  this.Values?.Split(';')?.Select(s => new SelectionValue() { Name = s, Value = s })
			                      ?.ToArray();

			AutoComplete = field.AutoComplete;

			// Field types not listed here leave ControlType null.
			switch (field.FieldType)
			{
				case FieldTypes.TextBox:
					ControlType = "textbox"; break;
				case FieldTypes.DropDown:
					ControlType = "dropdown"; break;
				case FieldTypes.Radio:
					ControlType = "radiobuttons"; break;
				case FieldTypes.Checkbox:
					ControlType = "checkboxes"; break;
				case FieldTypes.MultiSelect:
					ControlType = "multiselect"; break;
				case FieldTypes.TextArea:
					ControlType = "textarea"; break;
				case FieldTypes.Date:
					ControlType = "date"; break;
			}
		}

		[DataMember(Name = "selectionValues")]
		public SelectionValue[] SelectionValues { get; set; }

		[DataMember(Name = "required")]
		public bool Required { get; private set; }

		[DataMember(Name = "validationMessage")]
		public string ValidationMessage { get; private set; }

		[DataMember(Name = "validationRegex")]
		public string ValidationRegex { get; private set; }

		[DataMember(Name = "validationRegexMessage")]
		public string ValidationRegexMessage { get; private set; }

		[DataMember(Name = "existingValue")]
		public string ExistingValue { get; set; }

		[DataMember(Name = "values")]
		public string Values { get; set; }

		[DataMember(Name = "defaultValue")]
		public string DefaultValue { get; set; }

		[DataMember(Name = "overwriteExistingWithDefault")]
		public bool OverwriteExistingWithDefault { get; set; }

		[DataMember(Name = "displayInline")]
		public bool DisplayInline { get; set; }

		[DataMember(Name = "inlineColumns")]
		public int InlineColumns { get; set; }

		/// <summary>
		/// Get-only, so only the constructor sets it, to "custom".
		/// </summary>
		[DataMember(Name = "type")]
		public override string Type { get; }

		[DataMember(Name = "controlType")]
		public string ControlType { get; set; }

		[DataMember(Name = "autoComplete")]
		public bool AutoComplete { get; set; }
	}
}
