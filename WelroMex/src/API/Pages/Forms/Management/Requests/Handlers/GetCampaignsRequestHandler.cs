/*
 * Lists a page's campaigns, closed ones included and optionally filtered by name, by querying
 * through the mediator and projecting each result into a CampaignSummary array.
 */
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Forms.Queries;
using WelroMex.API.Pages.Forms.Management.Models;
using MediatR;

namespace WelroMex.API.Pages.Forms.Management.Requests.Handlers
{
    public class GetCampaignsRequestHandler : IRequestHandler<GetCampaignsRequest, GetCampaignsSummaryResponse>
    {
        private readonly IMediator _mediator;

        public GetCampaignsRequestHandler(IMediator mediator)
        {
            _mediator = mediator;
        }
        
        public async Task<GetCampaignsSummaryResponse> Handle(GetCampaignsRequest request, CancellationToken cancellationToken)
        {
            // IncludeClosed is always set here, so closed campaigns appear in the list; Name is
            // passed as received and is null when the caller gave none.
            var campaignsQueryResponse = await _mediator.Send(new CampaignsForPageQuery(request.PageId)
            {
                Name = request.Name,
                IncludeClosed = true
            }, cancellationToken);

            // Status is cast between two enum types by underlying value, so both enums must keep
            // the same number for each state; ToArray fixes the projection before it is returned.
            return new GetCampaignsSummaryResponse
            {
                Campaigns = campaignsQueryResponse.Campaigns.Select(c => new CampaignSummary
                {
                    Id = c.Id,
                    Name = c.Name,
                    Status = (Models.CampaignStatus)c.Status,
                    Pending = c.Pending,
                    Active = c.Active,
                    Expiry = c.Expiry,
                    Approved = c.Approved
                }).ToArray()
            };
        }
    }
}
