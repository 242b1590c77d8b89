/*
 * Mediator message carrying the id of the page to clone; the handler replies with an AppPageModel.
 */
using WelroMex.API.Administration.AppPages.Models;
using MediatR;

namespace WelroMex.API.Administration.AppPages.Requests
{
    public class ClonePageRequest : IRequest<AppPageModel>
    {
        public ClonePageRequest(string pageId)
        {
            PageId = pageId;
        }
        public string PageId { get; }
    }
}
