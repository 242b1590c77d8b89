using System;
using FluentValidation.Validators;

namespace PriraTor.WebApps.Common.Util.Validation
{
    /// <summary>
    /// Passes when the text parses as a Guid. Null passes too, as with the other FluentValidation
    /// format validators; pair it with NotEmpty to require a value.
    /// </summary>
    public class GuidValidator : PropertyValidator
    {
        protected override bool IsValid(PropertyValidatorContext context) =>
            context.PropertyValue == null || Guid.TryParse(context.PropertyValue as string, out _);

        protected override string GetDefaultMessageTemplate() => "'{PropertyName}' must be a valid Guid.";
    }
}
