/*
 * Rejects an overview query whose page id is empty, reporting an error-severity validation failure
 * with a fixed message.
 */
using FluentValidation;

namespace WelroMex.MVC.Commands.RIA
{
    internal class OverviewQueryValidator: AbstractValidator<OverviewMvcQuery>
    {
        public OverviewQueryValidator()
        {
            RuleFor(command => command.PageId).NotEmpty()
                .WithMessage("Page Id Must be have a value.")
                .WithSeverity(Severity.Error);
        }
        

    }
}
