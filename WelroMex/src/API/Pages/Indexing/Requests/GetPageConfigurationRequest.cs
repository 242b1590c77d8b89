/*
 * Request for a page's configuration for a given user; GetPageConfigurationValidator rejects a
 * null, empty or whitespace PageId.
 */
using System.Security.Principal;
using MediatR;
using WelroMex.API.Pages.Indexing.Models;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetPageConfigurationRequest : IRequest<IndexingPageConfiguration>
    {
        public string PageId { get; }
        
        public IPrincipal User { get; }
        public GetPageConfigurationRequest(string pageId, IPrincipal user)
        {
            PageId = pageId;
            User = user;
        }
    }
}
