/*
 * MediatR request for a page's success message content, keyed by page id; the handler may return
 * null.
 */
using WelroMex.API.Pages.Forms.CustomFormMessages.Models;
using MediatR;

namespace WelroMex.API.Administration.Pages.Forms.Requests
{
    public class GetSuccessMessageContentRequest : IRequest<GetSuccessMessageContentResponse>
    {
        public GetSuccessMessageContentRequest(string pageId)
        {
            PageId = pageId;
        }

        public string PageId { get; }
    }
}
