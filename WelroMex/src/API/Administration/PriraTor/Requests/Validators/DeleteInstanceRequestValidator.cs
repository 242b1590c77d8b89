/*
 * FluentValidation rules for deleting an instance: the Id must be present, and NotEmpty also
 * rejects its type's default value.
 */
using FluentValidation;

namespace WelroMex.API.Administration.PriraTorServer.Requests.Validators
{
    public class DeleteInstanceRequestValidator: AbstractValidator<DeleteInstanceRequest>
    {
        public DeleteInstanceRequestValidator()
        {
            RuleFor(command => command.Id).NotNull().NotEmpty();
        }
    }
}
