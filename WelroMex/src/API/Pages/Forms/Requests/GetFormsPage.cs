/*
 * MediatR request for a page's FormsPage model, carrying the page id and the principal making the
 * request.
 */
using System.Security.Principal;
using MediatR;
using WelroMex.API.Pages.Forms.Models;

namespace WelroMex.API.Pages.Forms.Requests
{
    public class GetFormsPage : IRequest<FormsPage>
    {
        public string PageId { get; }
        public IPrincipal User { get; }

        public GetFormsPage(string pageId, IPrincipal user)
        {
            PageId = pageId;
            User = user;
        }
    }
}
