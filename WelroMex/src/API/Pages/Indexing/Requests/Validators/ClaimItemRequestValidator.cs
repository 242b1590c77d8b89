/*
 * Requires ClaimItemRequest.ItemId to pass the Guid rule; the handler calls new Guid on this
 * string, which throws on malformed text.
 */
using FluentValidation;
using WelroMex.API.Util.Validation;

namespace WelroMex.API.Pages.Indexing.Requests.Validators
{
    public class ClaimItemRequestValidator : AbstractValidator<ClaimItemRequest>
    {
        public ClaimItemRequestValidator()
        {
            RuleFor(request => request.ItemId)
                .Guid();
        }
    }
}
