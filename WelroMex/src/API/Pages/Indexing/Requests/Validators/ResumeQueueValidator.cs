/*
 * Requires ResumeQueue.QueueId to be non-null and to pass the project's Guid rule.
 */
using FluentValidation;
using WelroMex.API.Util.Validation;

namespace WelroMex.API.Pages.Indexing.Requests.Validators
{
    public class ResumeQueueValidator : AbstractValidator<ResumeQueue>
    {
        public ResumeQueueValidator()
        {
            RuleFor(queue => queue.QueueId)
                .NotNull()
                .Guid();
        }
    }
}
