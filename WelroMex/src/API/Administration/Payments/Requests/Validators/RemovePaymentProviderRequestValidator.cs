/*
 * Applies the project's Guid rule to RemoveInstanceRequest's ProviderId, which holds the id of the
 * instance being removed.
 */
using WelroMex.API.Util.Validation;
using FluentValidation;

namespace WelroMex.API.Administration.Payments.Requests.Validators
{
    public class RemovePaymentProviderRequestValidator : AbstractValidator<RemoveInstanceRequest>
    {
        public RemovePaymentProviderRequestValidator()
        {
            RuleFor(request => request.ProviderId).Guid();
        }
    }
}
