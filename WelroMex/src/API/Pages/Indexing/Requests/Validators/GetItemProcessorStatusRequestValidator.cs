/*
 * Requires a non-empty processor array; NotEmpty alone also fails on null, so NotNull adds a
 * separate error for that case.
 */
using FluentValidation;

namespace WelroMex.API.Pages.Indexing.Requests.Validators
{
    public class GetItemProcessorStatusRequestValidator : AbstractValidator<GetItemProcessorStatusRequest>
    {
        public GetItemProcessorStatusRequestValidator()
        {
            RuleFor(request => request.Processors)
                .NotNull()
                .NotEmpty();
        }
    }
}
