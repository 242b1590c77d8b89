/*
 * MediatR request sent by the search constraints endpoint, carrying the page id, field id and
 * payload of existing values to the handler that returns Vue default constraints.
 */
using WelroMex.API.Pages.Shared.Fields.Models;
using WelroMex.MVC.Forms.Fields.Vue;
using MediatR;

namespace WelroMex.API.Pages.Shared.Fields.Requests
{
    public class GenerateSearchConstraintsRequest : IRequest<VueDefaultConstraints>
    {
        public string PageId { get; }
        public string FieldId { get; }
        public GenerateSearchConstraintsPayload Payload { get; }

        public GenerateSearchConstraintsRequest(string pageId, string fieldId, GenerateSearchConstraintsPayload payload)
        {
            PageId = pageId;
            FieldId = fieldId;
            Payload = payload;
        }
    }
}
