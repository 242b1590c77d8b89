/*
 * Mediator message carrying the id of the page to delete; the handler replies with a bool.
 */
using WelroMex.API.Administration.AppPages.Models;
using MediatR;

namespace WelroMex.API.Administration.AppPages.Requests
{
    public class DeletePageRequest : IRequest<bool>
    {
        public DeletePageRequest(string pageId)
        {
            PageId = pageId;
        }
        public string PageId { get; }
    }
}
