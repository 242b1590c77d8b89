/*
 * Request for the items in one queue, pairing the queue Guid with paging, filter, sort and
 * inclusion options.
 */
using System;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetItemsInQueueRequest : IRequest<GetItemsInQueueResponse>
    {
        public Guid QueueId { get; }
        
        public GetItemsInQueueRequestParameters Parameters { get; }

        public GetItemsInQueueRequest(Guid queueId, GetItemsInQueueRequestParameters parameters)
        {
            QueueId = queueId;
            Parameters = parameters;
        }
    }
}
