/*
 * MediatR request for a page's raw token-error template, which its handler reads from
 * tokenError.html in that page's folder.
 */
using MediatR;

namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models
{
    public class GetTokenErrorMessageContentRequest : IRequest<GetTokenErrorMessageContentResponse>
    {
        public string PageId { get; }

        public GetTokenErrorMessageContentRequest(string pageId)
        {
            PageId = pageId;
        }
    }
}
