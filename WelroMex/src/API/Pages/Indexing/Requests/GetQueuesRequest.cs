/*
 * Request for a list of queues; a null parameters argument is replaced with defaults, so
 * Parameters is never null.
 */
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetQueuesRequest : IRequest<GetQueuesResponse>
    {
        public GetQueuesRequestParameters Parameters { get; }

        public GetQueuesRequest(GetQueuesRequestParameters parameters)
        {
            Parameters = parameters ?? new GetQueuesRequestParameters();
        }


    }
}
