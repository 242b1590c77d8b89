/*
 * Turns a stored lookup field definition into a data-contract model for the client. The
 * constructor copies validation, refresh and display settings, joins the query's placeholders and
 * maps the lookup type to a control name. VueHelper.For creates the model, and
 * VueHelper.ApplyMetadata then fills ExistingValue from the item's saved data.
 */
using System.Runtime.Serialization;
using PriraTor.WebApps.Administration.Fields;
using WelroMex.Fields;

namespace WelroMex.MVC.Forms.Fields.Vue
{
	/// <summary>
	/// Client model for lookup fields, whose options come from a query.
	/// </summary>
	[DataContract]
	internal class VueLookupFieldModel : VueFieldModel
	{
		/// <summary>
		/// Fixed tag that tells the client this is a lookup model; the custom model uses "custom"
		/// instead.
		/// </summary>
		public override string Type { get; } = "lookup";

		public VueLookupFieldModel(LookupField field)
			: base(field)
		{
			// Properties with private setters can only be set here, so these copies fix their
			// values for the model's lifetime.
			Required = field.ValidationMandatory;
			ValidationRegexMessage = field.ValidationRegexMessage;
			ValidationMessage = field.ValidationMessage;
			AutoRefresh = field.AutoRefresh;
			ExcludeExistingValueOnRefresh = field.ExcludeExistingValueOnRefresh;
			DisplayInline = field.DisplayInline;

			ValidationRegex = field.ValidationRegex;
			ValidationRegexMessage = field.ValidationRegexMessage;
			// The query's placeholders are joined with ';' for the client, e.g. two names give
			// "x;y".
			Placeholder = string.Join(";", field.Query.GetPlaceholdersInString());

			AutoComplete = field.AutoComplete;

			RequireResults = field.RequireResults;
			NoResultsValues = field.NoResultsValues;

			// A lookup type not listed here leaves ControlType null.
			switch (field.FieldType)
			{
				case LookupField.LookupType.TextBox:
					ControlType = "textbox";
					break;
				case LookupField.LookupType.CheckBox:
					ControlType = "checkboxes";
					break;
				case LookupField.LookupType.DropDown:
					ControlType = "dropdown";
					break;
				case LookupField.LookupType.MultipleSelect:
					ControlType = "multiselect";
					break;
				case LookupField.LookupType.RadioButton:
					ControlType = "radiobuttons";
					break;
			}
		}

		[DataMember(Name = "required")]
		public bool Required { get; private set; }

		[DataMember(Name = "validationMessage")]
		public string ValidationMessage { get; private set; }

		[DataMember(Name = "autoRefresh")]
		public bool AutoRefresh { get; private set; }

		[DataMember(Name = "validationRegex")]
		public string ValidationRegex { get; private set; }

		[DataMember(Name = "validationRegexMessage")]
		public string ValidationRegexMessage { get; private set; }

		/// <summary>
		/// Stays null after construction; VueHelper.ApplyMetadata sets it to the matched item's
		/// SelectedValue.
		/// </summary>
		[DataMember(Name = "existingValue")]
		public string ExistingValue { get; set; }

		[DataMember(Name = "placeholder")]
		public string Placeholder { get; private set; }

		[DataMember(Name = "controlType")]
		public string ControlType { get; set; }

		[DataMember(Name = "autoComplete")]
		public bool AutoComplete { get; set; }

		[DataMember(Name = "requireResults")]
		public bool RequireResults { get; set; }

		[DataMember(Name = "excludeExistingValueOnRefresh")]
		public bool ExcludeExistingValueOnRefresh { get; set; }

		/// <summary>
		/// Copied as the stored string without parsing or splitting.
		/// </summary>
		[DataMember(Name = "noResultsValues")]
		public string NoResultsValues { get; private set; }

		[DataMember(Name = "displayInline")]
		public bool DisplayInline { get; set; }
	}
}
