/*
 * MediatR request sent by the integration search endpoint, carrying the page id, field id and
 * search payload as received to the handler returning IntegrationSearchResults.
 */
using WelroMex.API.Pages.Shared.Fields.Models;
using MediatR;

namespace WelroMex.API.Pages.Shared.Fields.Requests
{
    public class ExecuteIntegrationSearch : IRequest<IntegrationSearchResults>
    {
        public string PageId { get; }
        public string FieldId { get; }
        public IntegrationSearchPayload Payload { get;  }

        public ExecuteIntegrationSearch(string pageId, string fieldId, IntegrationSearchPayload payload)
        {
            PageId = pageId;
            FieldId = fieldId;
            Payload = payload;
        }
    }
}
