/*
 * Requires CloseQueue.QueueId to be non-null and to pass the project's Guid rule.
 */
using FluentValidation;
using WelroMex.API.Util.Validation;

namespace WelroMex.API.Pages.Indexing.Requests.Validators
{
    public class CloseQueueValidator : AbstractValidator<CloseQueue>
    {
        public CloseQueueValidator()
        {
            RuleFor(queue => queue.QueueId)
                .NotNull()
                .Guid();
        }
    }
}
