/*
 * Asks for a page's campaign list; PageId is fixed at construction, while Name is a settable
 * optional filter that stays null when not supplied.
 */
using WelroMex.API.Pages.Forms.Management.Models;
using MediatR;

namespace WelroMex.API.Pages.Forms.Management.Requests
{
    public class GetCampaignsRequest : IRequest<GetCampaignsSummaryResponse>
    {
        public string PageId { get; }
        public string Name { get; set; }

        public GetCampaignsRequest(string pageId)
        {
            PageId = pageId;
        }
    }
}
