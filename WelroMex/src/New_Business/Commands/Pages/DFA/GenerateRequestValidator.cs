/*
 * Validates a GenerateCommand by requiring a PageId.
 */
using FluentValidation;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    public class GenerateRequestValidator : FluentValidation.AbstractValidator<GenerateCommand>
    {
        public GenerateRequestValidator()
        {
            // NotEmpty fails on null, blank strings, empty collections or a value type's default.
            RuleFor(request => request.PageId).NotEmpty();
        }
    }
}
