using System;
using MediatR;

namespace WelroMex.API.Pages.Forms.Requests
{
    /// <summary>
    /// Unassigns a form from a campaign
    /// </summary>
    public class UnassignFormFromCampaignRequest : IRequest
    {
        /// <summary>
        /// Rights are checked against the form's stored page, not against this PageId.
        /// </summary>
        public string PageId { get; }
        public Guid FormId { get; }

        /// <summary>
        /// Creates a new UnassignFormFromCampaignRequest
        /// </summary>
        /// <param name="pageId">Id of the page the form belongs to</param>
        /// <param name="formId">Id  of the form to be unassigned from it's campaign</param>
        public UnassignFormFromCampaignRequest(string pageId, Guid formId)
        {
            PageId = pageId;
            FormId = formId;
        }
    }
}
