/*
 * MediatR request whose handler overwrites the page's tokenError.html with MessageContent, the
 * template that GetTokenErrorMessageHandler later renders.
 */
using MediatR;

namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models
{
    public class SetTokenErrorMessageContentRequest : IRequest<SetTokenErrorMessageContentResponse>
    {
        public string PageId { get; }

        public string MessageContent { get; }

        public SetTokenErrorMessageContentRequest(string pageId, string messageContent)
        {
            PageId = pageId;
            MessageContent = messageContent;
        }
    }
}
