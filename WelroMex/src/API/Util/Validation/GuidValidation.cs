using PriraTor.WebApps.Common.Util.Validation;
using FluentValidation;
using FluentValidation.Validators;

namespace WelroMex.API.Util.Validation
{
    /// <summary>
    /// Utility class to help perform GUID based input validation against an API contract.
    /// </summary>
    public static class GuidValidation
    {
        /// <summary>
        /// Performs a GUID (Globally Unique Identifier) validation on a string input.
        /// </summary>
        /// <typeparam name="T">Generic type that defines the contract.</typeparam>
        /// <param name="builder"><see cref="IRuleBuilder"/> instance.</param>
        /// <param name="message">Optional callback that should allow you to customise the error message. By default this is not required.</param>
        public static IRuleBuilder<T, string> Guid<T>(this IRuleBuilder<T, string> builder, System.Func<string, string> message = null)
        {
            // Adds GuidValidator to the rule and returns the builder so further rules can be
            // chained.
            return builder.SetValidator(new GuidValidator());
        }
    }
}
