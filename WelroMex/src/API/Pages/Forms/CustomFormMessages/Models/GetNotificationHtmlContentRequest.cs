/*
 * MediatR request carrying only a page id, answered with a GetNotificationHtmlContentResponse that
 * holds that page's notification HTML.
 */
using MediatR;

namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models
{
    public class GetNotificationHtmlContentRequest : IRequest<GetNotificationHtmlContentResponse>
    {
        public string PageId { get; }

        public GetNotificationHtmlContentRequest(string pageId)
        {
            PageId = pageId;
        }
    }
}
