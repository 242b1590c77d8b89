/*
 * Request for indexing page models, optionally narrowed by a settable PageId that is null unless
 * set.
 */
using System.Security.Principal;
using WelroMex.API.Pages.Indexing.Models;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetIndexingPagesRequest : IRequest<IndexingPageModel[]>
    {
        public string PageId { get; set; }
    }
}
