/*
 * MediatR request sent by the integration browse endpoint, carrying the page id, field id and the
 * payload naming the node to query.
 */
using WelroMex.API.Pages.Shared.Fields.Models;
using MediatR;

namespace WelroMex.API.Pages.Shared.Fields.Requests
{
    public class GetBrowseNode : IRequest<IntegrationBrowseResults>
    {
        public string PageId { get; }

        public string FieldId { get; }

        public IntegrationBrowsePayload Payload { get; }

        public GetBrowseNode(string pageId, string fieldId, IntegrationBrowsePayload payload)
        {
            PageId = pageId;
            FieldId = fieldId;
            Payload = payload;
        }
    }
}
