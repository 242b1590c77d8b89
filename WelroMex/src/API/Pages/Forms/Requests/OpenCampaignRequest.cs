/*
 * Message naming the campaign to open, the counterpart of CloseCampaignRequest; it returns no
 * data.
 */
using System;
using MediatR;

namespace WelroMex.API.Pages.Forms.Requests
{
    public class OpenCampaignRequest : IRequest
    {
        public Guid CampaignId { get; }

        public OpenCampaignRequest(Guid campaignId)
        {
            CampaignId = campaignId;
        }
    }
}
