/*
 * Declares FluentValidation rules for creating a campaign: the page id and the payload's campaign
 * name must both be non-empty.
 */
using FluentValidation;

namespace WelroMex.API.Pages.Forms.Management.Requests
{
    public class CreateCampaignRequestValidator : AbstractValidator<CreateCampaignRequest>
    {
        public CreateCampaignRequestValidator()
        {
            RuleFor(request => request.PageId).NotEmpty();
            RuleFor(request => request.Payload.Name).NotEmpty();
        }
    }
}
