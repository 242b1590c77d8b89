/*
 * Carries a create-campaign call from the controller to its handler: the page id and the posted
 * payload, with CreateCampaignResponse returning the new campaign's Guid.
 */
using System;
using WelroMex.API.Pages.Forms.Management.Models;
using MediatR;

namespace WelroMex.API.Pages.Forms.Management.Requests
{
    public class CreateCampaignRequest : ApiRequest<CreateCampaignResponse>
    {
        public string PageId { get; }
        public CreateCampaignRequestPayload Payload { get; }

        public CreateCampaignRequest(string pageId, CreateCampaignRequestPayload payload)
        {
            PageId = pageId;
            Payload = payload;
        }
    }

    public class CreateCampaignResponse
    {
        public Guid Id { get; set; }
    }
}
