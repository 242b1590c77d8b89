/*
 * Requests the management summary for one page, carrying the caller's principal along with the
 * page id, both fixed at construction.
 */
using System.Security.Principal;
using WelroMex.API.Pages.Forms.Management.Models;
using MediatR;

namespace WelroMex.API.Pages.Forms.Management.Requests
{
    public class GetSummaryRequest : IRequest<GetSummaryResponse>
    {
        public string PageId { get; }
        public IPrincipal User { get; }

        public GetSummaryRequest(string pageId, IPrincipal user)
        {
            PageId = pageId;
            User = user;
        }
    }
}
