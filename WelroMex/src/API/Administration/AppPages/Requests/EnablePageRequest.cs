/*
 * Mediator message naming the page to re-enable by id; the handler's reply is typed AppPageModel.
 */
using WelroMex.API.Administration.AppPages.Models;
using MediatR;

namespace WelroMex.API.Administration.AppPages.Requests
{
    public class EnablePageRequest:IRequest<AppPageModel>
    {
        public EnablePageRequest(string pageId)
        {
            PageId = pageId;
        }
        public string PageId { get; }
    }
}
