using System;
using WelroMex.API.Pages.Forms.Management.Models;
using MediatR;

namespace WelroMex.API.Pages.Forms.Requests
{
    /// <summary>
    /// Request to update a campaign
    /// </summary>
    public class UpdateCampaignRequest : IRequest
    {
        /// <summary>
        /// Creates a new UpdateCampaignRequest
        /// </summary>
        /// <param name="pageId">The page id the capmaign belongs to</param>
        /// <param name="campaignId">The campaign id</param>
        /// <param name="payload">The update payload</param>
        public UpdateCampaignRequest(string pageId, Guid campaignId, UpdateCampaignRequestPayload payload)
        {
            // All three values are stored as given. Nothing here checks that the campaign belongs
            // to the page or that the payload is non-null.
            PageId = pageId;
            CampaignId = campaignId;
            Payload = payload;
        }

        /// <summary>
        /// Page the campaign belongs to
        /// </summary>
        public string PageId { get; }


        /// <summary>
        /// The campaign id
        /// </summary>
        public Guid CampaignId { get; }

        /// <summary>
        /// The campaign update payload
        /// </summary>
        public UpdateCampaignRequestPayload Payload { get; }
    }
}
