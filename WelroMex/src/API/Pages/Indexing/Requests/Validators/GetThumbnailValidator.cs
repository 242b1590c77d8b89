/*
 * Requires GetThumbnailRequest.ItemId to pass the Guid rule; Size and User are not checked.
 */
using FluentValidation;
using WelroMex.API.Util.Validation;

namespace WelroMex.API.Pages.Indexing.Requests.Validators
{
    public class GetThumbnailValidator : AbstractValidator<GetThumbnailRequest>
    {
        public GetThumbnailValidator()
        {
            RuleFor(request => request.ItemId)
                .Guid();
        }
    }
}
