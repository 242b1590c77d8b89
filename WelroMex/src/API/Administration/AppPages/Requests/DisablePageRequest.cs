/*
 * Mediator message naming the page to disable by id; the handler's reply is typed AppPageModel.
 */
using WelroMex.API.Administration.AppPages.Models;
using MediatR;

namespace WelroMex.API.Administration.AppPages.Requests
{
    public class DisablePageRequest:IRequest<AppPageModel>
    {
        public DisablePageRequest(string pageId)
        {
            PageId = pageId;
        }
        public string PageId { get; }
    }
}
