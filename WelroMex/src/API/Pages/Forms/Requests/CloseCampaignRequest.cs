/*
 * Message naming the campaign to close; as a result-less IRequest it returns no data.
 */
using System;
using MediatR;

namespace WelroMex.API.Pages.Forms.Requests
{
    public class CloseCampaignRequest : IRequest
    {
        public Guid CampaignId { get; }

        public CloseCampaignRequest(Guid campaignId)
        {
            CampaignId = campaignId;
        }
    }
}
