/*
 * FluentValidation rule that rejects an update request whose Instance payload is null.
 */
using FluentValidation;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Validators
{
    public class UpdateInstanceRequestValidator: AbstractValidator<UpdateInstanceRequest>
    {
        public UpdateInstanceRequestValidator()
        {
            RuleFor(request => request.Instance).NotNull();
        }
    }
}
