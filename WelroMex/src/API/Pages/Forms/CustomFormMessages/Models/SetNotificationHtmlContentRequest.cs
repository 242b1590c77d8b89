/*
 * MediatR request whose handler writes MessageContent to the page's DFA-Dispatch.html, replacing
 * any earlier file, and echoes the content back.
 */
using MediatR;

namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models
{
    public class SetNotificationHtmlContentRequest : IRequest<SetNotificationHtmlContentResponse>
    {
        public string PageId { get; }

        public string MessageContent { get; }

        public SetNotificationHtmlContentRequest(string pageId, string messageContent)
        {
            PageId = pageId;
            MessageContent = messageContent;
        }
    }
}
