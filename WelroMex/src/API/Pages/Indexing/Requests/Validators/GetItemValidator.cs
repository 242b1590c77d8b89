/*
 * Requires GetItemRequest.ItemId to pass the Guid rule from the project's validation helpers.
 */
using FluentValidation;
using WelroMex.API.Util.Validation;

namespace WelroMex.API.Pages.Indexing.Requests.Validators
{
    public class GetItemValidator : AbstractValidator<GetItemRequest>
    {
        public GetItemValidator()
        {
            RuleFor(request => request.ItemId)
                .Guid();
        }
    }
}
