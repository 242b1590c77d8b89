/*
 * MediatR request for the Link array of one page, together with the requesting principal.
 */
using System.Security.Principal;
using WelroMex.API.Pages.Forms.Models;
using MediatR;

namespace WelroMex.API.Pages.Forms.Requests
{
    public class GetPageLinks : IRequest<Link[]>
    {
        public string PageId { get; }
        public IPrincipal User { get; }

        public GetPageLinks(string pageId, IPrincipal user)
        {
            PageId = pageId;
            User = user;
        }
    }
}
