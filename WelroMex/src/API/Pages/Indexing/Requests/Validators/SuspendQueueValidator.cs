/*
 * Requires SuspendQueue.QueueId to be non-null and to pass the project's Guid rule.
 */
using FluentValidation;
using WelroMex.API.Util.Validation;

namespace WelroMex.API.Pages.Indexing.Requests.Validators
{
    public class SuspendQueueValidator : AbstractValidator<SuspendQueue>
    {
        public SuspendQueueValidator()
        {
            RuleFor(queue => queue.QueueId)
                .NotNull()
                .Guid();
        }
    }
}
