/*
 * Request sent by the field lookup search endpoint, holding the page id, field id and lookup
 * payload; it derives from ApiRequest<LookupResults>.
 */
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex.API.Pages.Shared.Fields.Requests
{
    public class ExecuteLookup : ApiRequest<LookupResults>
    {
        public string PageId { get; }

        public string FieldId { get; }
        public LookupPayload Payload { get; }

        public ExecuteLookup(string pageId, string fieldId, LookupPayload payload)
        {
            PageId = pageId;
            FieldId = fieldId;
            Payload = payload;
        }
    }
}
