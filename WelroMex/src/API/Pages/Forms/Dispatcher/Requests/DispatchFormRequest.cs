/*
 * Immutable mediator request that pairs the route form id with the dispatch payload; its handler
 * uses the form id as the page id for the new forms.
 */
using WelroMex.API.Pages.Forms.Dispatcher.Models;

using MediatR;

namespace WelroMex.API.Pages.Forms.Dispatcher.Requests
{
    public class DispatchFormRequest : IRequest<DispatchFormResponse>
    {
        public string FormId { get; }
        public DispatchRequestPayload Payload { get; }

        public DispatchFormRequest(string formId, DispatchRequestPayload payload)
        {
            FormId = formId;
            Payload = payload;
        }
    }
}
