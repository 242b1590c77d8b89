/*
 * MediatR request whose handler overwrites the page's save.html with MessageContent and creates
 * the page's template folder when it is missing.
 */
using MediatR;

namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models
{
    public class SetSaveMessageContentRequest : IRequest<SetSaveMessageContentResponse>
    {
        public string PageId { get; }

        public string MessageContent { get; }

        public SetSaveMessageContentRequest(string pageId, string messageContent)
        {
            PageId = pageId;
            MessageContent = messageContent;
        }
    }
}
