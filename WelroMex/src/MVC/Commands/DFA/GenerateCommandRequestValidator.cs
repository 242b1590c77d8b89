/*
 * Requires a PageId; NotEmpty also rejects empty or whitespace-only ids, which the constructor's
 * null check lets through.
 */
using FluentValidation;

namespace WelroMex.MVC.Commands.DFA
{
    public class GenerateCommandRequestValidator : AbstractValidator<GenerateCommand>

    {
        public GenerateCommandRequestValidator()
        {
            RuleFor(command => command.PageId).NotNull().NotEmpty();
        }
    }
}
