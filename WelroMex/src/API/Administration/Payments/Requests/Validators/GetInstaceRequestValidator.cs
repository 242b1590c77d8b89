/*
 * Applies the Guid rule from WelroMex.API.Util.Validation to the instance id of a single-instance
 * lookup.
 */
using WelroMex.API.Util.Validation;
using FluentValidation;

namespace WelroMex.API.Administration.Payments.Requests.Validators
{
    public class GetInstaceRequestValidator : AbstractValidator<GetInstanceRequest>
    {
        public GetInstaceRequestValidator()
        {
            RuleFor(request => request.InstanceId).Guid();
        }
    }
}
