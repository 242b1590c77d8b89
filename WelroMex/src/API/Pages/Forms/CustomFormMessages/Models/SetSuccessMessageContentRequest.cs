/*
 * MediatR request whose handler overwrites the page's success.html with MessageContent and first
 * creates the template folder when needed.
 */
using MediatR;

namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models
{
    public class SetSuccessMessageContentRequest : IRequest<SetSuccessMessageContentResponse>
    {
        public string PageId { get; }

        public string MessageContent { get; }

        public SetSuccessMessageContentRequest(string pageId, string messageContent)
        {
            PageId = pageId;
            MessageContent = messageContent;
        }
    }
}
