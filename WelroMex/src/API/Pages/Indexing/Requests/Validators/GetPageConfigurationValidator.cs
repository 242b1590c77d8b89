/*
 * Requires a PageId; FluentValidation's NotEmpty rejects null, empty and whitespace-only strings.
 */
using FluentValidation;

namespace WelroMex.API.Pages.Indexing.Requests.Validators
{
    public class GetPageConfigurationValidator : AbstractValidator<GetPageConfigurationRequest>
    {
        public GetPageConfigurationValidator()
        {
            RuleFor(request => request.PageId)
                .NotEmpty();
        }
    }
}
