/*
 * Request for a page's rendered token-error message; SaveToken is handed to the template filter as
 * the saveToken value.
 */
using MediatR;

namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models
{
    public class GetTokenErrorMessageRequest : IRequest<GetTokenErrorMessageResponse>
    {
        public string PageId { get; }

        public string SaveToken { get; }

        public GetTokenErrorMessageRequest(string pageId, string token)
        {
            PageId = pageId;
            SaveToken = token;
        }
    }
}
