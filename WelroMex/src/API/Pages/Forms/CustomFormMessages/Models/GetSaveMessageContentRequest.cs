/*
 * MediatR request for a page's raw save.html template, which GetSaveMessageContentHandler reads
 * from that page's template folder.
 */
using MediatR;

namespace WelroMex.API.Pages.Forms.CustomFormMessages.Models
{
    public class GetSaveMessageContentRequest : IRequest<GetSaveMessageContentResponse>
    {
        public string PageId { get; }

        public GetSaveMessageContentRequest(string pageId)
        {
            PageId = pageId;
        }
    }
}
