/*
 * MediatR request sent by the integration lookup endpoint, carrying the page id, field id and
 * lookup body as received to the handler returning an IntegrationLookupResponse.
 */
using WelroMex.API.Pages.Shared.Fields.Models;
using MediatR;

namespace WelroMex.API.Pages.Shared.Fields.Requests
{
    public class ExecuteIntegrationLookup : IRequest<IntegrationLookupResponse>
    {
        public string PageId { get; }
        public string FieldId { get; }
        public IntegrationLookupRequest Request { get; }

        public ExecuteIntegrationLookup(string pageId, string fieldId, IntegrationLookupRequest request)
        {
            PageId = pageId;
            FieldId = fieldId;
            Request = request;
        }
    }
}
