/*
 * Converts a custom field in both directions between the API model and the web-app CustomField as
 * an AutoMapper type converter. Each Convert fills the destination it is given, or a new one when
 * that is null, copying properties one by one. The display type is translated through the
 * ResolutionContext mapper, so a mapping between CustomDisplayType and FieldTypes must also be
 * configured.
 */
using System.Linq;
using AutoMapper;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom;
using CustomField = WelroMex.API.Administration.Shared.Fields.Models.CustomField;

namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class CustomFieldConverter : ITypeConverter<CustomField, PriraTor.WebApps.Administration.Fields.CustomField>, ITypeConverter<PriraTor.WebApps.Administration.Fields.CustomField, CustomField>

    {
        public CustomField Convert(PriraTor.WebApps.Administration.Fields.CustomField field, CustomField model, ResolutionContext context)
        {
            model = model ?? new CustomField();

            model.Disabled = field.Disabled;
            model.Id = field.FieldName;
            model.Name = field.DisplayName;
            model.Mandatory = field.ValidationMandatory;
            model.ValidationMessage = field.ValidationMessage;
            model.Regex = field.ValidationRegex;
            model.RegexMessage = field.ValidationRegexMessage;
            model.Values = field.FieldValue;
            // Explicit selection values win. Only when the field has none is FieldValue split on
            // semicolons, each part becoming a name with a null value. For example, FieldValue
            // "Red;Blue" with no SelectionValues gives two entries, Red and Blue. If both are
            // null, the result is null.
            model.SelectionValues = field.SelectionValues?.Select(value => new SelectionValue(value.Name, value.Value))
                .ToArray() ??
                                    field.FieldValue?.Split(';').Select(s => new SelectionValue(s, (string)null))
                                        .ToArray();
            model.Display = context.Mapper.Map<WelroMex.API.Administration.Shared.Fields.Models.CustomDisplayType>(field.FieldType);
            model.Default = field.DefaultValue;
            model.OverwriteExistingWithDefault = field.OverwriteExistingWithDefault;
            model.DisplayInline = field.DisplayInline;
            model.InlineColumns = field.InlineColumns;
            model.ReadOnly = field.ReadOnly;
            model.Hidden = field.Hidden;
            model.AutoComplete = field.AutoComplete;

            return model;
        }

        public PriraTor.WebApps.Administration.Fields.CustomField Convert(CustomField model, PriraTor.WebApps.Administration.Fields.CustomField field, ResolutionContext context)
        {
            // An existing destination object is updated in place, so properties this method does
            // not set keep their previous values.
            field = field ?? new PriraTor.WebApps.Administration.Fields.CustomField();

            field.DisplayName = model.Name;
            field.FieldName = model.Id;
            field.Disabled = model.Disabled;
            field.FieldType = context.Mapper.Map<PriraTor.WebApps.Administration.Fields.FieldTypes>(model.Display);
            field.FieldValue = model.Values;
            // A null SelectionValues stays null rather than becoming an empty array.
            field.SelectionValues = model.SelectionValues?.Select(value => new PriraTor.WebApps.Administration.Fields.SelectionValue()
            {
                Name = value.Name,
                Value = value.Value
            }).ToArray();
            field.ValidationMandatory = model.Mandatory;
            field.ValidationMessage = model.ValidationMessage;
            field.ValidationRegex = model.Regex;
            field.ValidationRegexMessage = model.RegexMessage;
            field.ShowInSummary = model.ShowInSummary;
            field.DefaultValue = model.Default;
            field.OverwriteExistingWithDefault = model.OverwriteExistingWithDefault;
            field.DisplayInline = model.DisplayInline;
            field.InlineColumns = model.InlineColumns;
            field.ReadOnly = model.ReadOnly;
            field.Hidden = model.Hidden;
            field.AutoComplete = model.AutoComplete;

            return field;
        }
    }
}
