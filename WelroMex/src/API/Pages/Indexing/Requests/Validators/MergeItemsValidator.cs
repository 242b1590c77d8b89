/*
 * Requires a Payload that lists at least one source.
 */
using FluentValidation;

namespace WelroMex.API.Pages.Indexing.Requests.Validators
{
    public class MergeItemsValidator : AbstractValidator<MergeItems>
    {
        public MergeItemsValidator()
        {
            RuleFor(items => items.Payload)
                .NotNull();
            
            // The When condition skips this rule for a null Payload; without it, reading
            // Payload.Sources would throw instead of reporting the NotNull error.
            RuleFor(items => items.Payload.Sources)
                .NotEmpty()
                .When(items => items.Payload != null);
        }
    }
}
