/*
 * MediatR request sent by the search types endpoint with the page id, field id and payload; the
 * payload is stored as received, so it is null when no body is sent.
 */
using MediatR;
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex.API.Pages.Shared.Fields.Requests
{
    public class GetIntegrationSearchTypes : IRequest<IntegrationSearchTypes>
    {
        public string PageId { get; }

        public string FieldId { get; }

        public IntegrationSearchTypesPayload Payload { get; }

        public GetIntegrationSearchTypes(string pageId, string fieldId, IntegrationSearchTypesPayload payload)
        {
            PageId = pageId;
            FieldId = fieldId;
            Payload = payload;
        }
    }
}
