/*
 * Request carrying only a page id, sent by the metadata endpoint to get that page's field
 * definitions.
 */
using MediatR;
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex.API.Pages.Shared.Fields.Requests
{
    public class GetPageFieldMetadata : IRequest<MetadataDefinition[]>
    {
        public string PageId { get; }

        public GetPageFieldMetadata(string pageId)
        {
            this.PageId = pageId;
        }
    }
}
