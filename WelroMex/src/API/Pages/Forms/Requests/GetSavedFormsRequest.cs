using System.Security.Principal;
using WelroMex.API.Pages.Forms.Models;
using MediatR;

namespace WelroMex.API.Pages.Forms.Requests
{
    /// <summary>
    /// Request to get all saved forms for a given page
    /// </summary>
    public class GetSavedFormsRequest : IRequest<FormSummary[]>
    {
        /// <summary>
        /// Creates a new GetSavedForms request
        /// </summary>
        /// <param name="pageId">The page to get saved forms for</param>
        public GetSavedFormsRequest(string pageId)
        {
            // Nothing is checked here, so a null or unknown page id is passed on as given.
            PageId = pageId;
        }
        
        /// <summary>
        /// The page to get saved forms for
        /// </summary>
        public string PageId { get; }
        
    }
}
