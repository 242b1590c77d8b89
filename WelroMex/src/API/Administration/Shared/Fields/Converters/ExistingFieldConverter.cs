/*
 * Converts existing-field definitions in both directions between the API model and the platform
 * field type, renaming properties as it goes. The renamed pairs are Name and DisplayName, Id and
 * FieldName, Regex and ValidationRegex, RegexMessage and ValidationRegexMessage, and Mandatory and
 * ValidationMandatory. Disabled and ReadOnly are copied directly.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Fields;
using ExistingField = PriraTor.WebApps.Administration.Fields.ExistingField;


namespace WelroMex.API.Administration.Shared.Fields.Converters
{
    public class ExistingFieldConverter : ITypeConverter<Models.ExistingField, ExistingField>,
        ITypeConverter<ExistingField, Models.ExistingField>
    {
        public ExistingField Convert(Models.ExistingField source, ExistingField destination,
            ResolutionContext context)
        {
            // If a destination is supplied, it is updated in place; otherwise a new one is made.
            // Only the seven properties below are written, so any other property of a supplied
            // destination keeps its value.
            destination = destination ?? new ExistingField();

            destination.Disabled = source.Disabled;
            destination.DisplayName = source.Name;
            destination.FieldName = source.Id;
            destination.ValidationRegex = source.Regex;
            destination.ValidationRegexMessage = source.RegexMessage;
            destination.ValidationMandatory = source.Mandatory;
            destination.ReadOnly = source.ReadOnly;

            return destination;
        }

        public Models.ExistingField Convert(ExistingField source, Models.ExistingField destination,
            ResolutionContext context)
        {
            // The reverse direction reuses a supplied model in the same way and writes the same
            // seven values under their model names.
            destination = destination ?? new Models.ExistingField();

            destination.Name = source.DisplayName;
            destination.Disabled = source.Disabled;
            destination.Id = source.FieldName;
            destination.Regex = source.ValidationRegex;
            destination.RegexMessage = source.ValidationRegexMessage;
            destination.ReadOnly = source.ReadOnly;
            destination.Mandatory = source.ValidationMandatory;

            return destination;
        }
    }
}
