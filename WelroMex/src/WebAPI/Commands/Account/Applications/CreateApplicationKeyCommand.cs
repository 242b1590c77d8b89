/*
 * Wraps a create-application request in a MediatR request that yields an ApplicationKeyModel.
 * Validation of the command is handed to the validator of the request model it carries.
 */
using MediatR;

using FluentValidation;
using WelroMex.WebAPI.Models.Account.Applications;

namespace WelroMex.WebAPI.Commands.Account.Applications
{
    public class CreateApplicationKeyCommand : IRequest<ApplicationKeyModel>
    {
        public CreateApplicationKeyCommand(PostCreateApplicationRequestModel request)
        {
            Request = request;
        }

        public PostCreateApplicationRequestModel Request { get; }
    }

    public class CreateApplicationKeyCommandValidator : AbstractValidator<CreateApplicationKeyCommand>
    {
        /// <summary>
        /// The field is static and readonly, so every instance of this command validator shares a
        /// single request-model validator.
        /// </summary>
        private static readonly IValidator<PostCreateApplicationRequestModel> ModelValidator = new PostCreateApplicationRequestModelValidator();

        public CreateApplicationKeyCommandValidator()
        {
            RuleFor(command => command.Request).SetValidator(ModelValidator);
        }
    }
}
