/*
 * Requires GetQueueDetailsRequest.QueueId to pass the Guid rule, whichever constructor built the
 * request.
 */
using FluentValidation;
using WelroMex.API.Util.Validation;

namespace WelroMex.API.Pages.Indexing.Requests.Validators
{
    public class GetQueueDetailsRequestValidator : AbstractValidator<GetQueueDetailsRequest>
    {
        public GetQueueDetailsRequestValidator()
        {
            RuleFor(request => request.QueueId)
                .Guid();
        }
    }
}
