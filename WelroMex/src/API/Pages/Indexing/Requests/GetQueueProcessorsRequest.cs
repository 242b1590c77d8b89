/*
 * Request for the processors of one queue, identified by Guid.
 */
using System;
using MediatR;
using Microsoft.Data.Sqlite;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetQueueProcessorsRequest : IRequest<Models.GetQueueProcessorsResponse>
    {
        public Guid QueueId { get; }

        public GetQueueProcessorsRequest(Guid queueId)
        {
            QueueId = queueId;
        }

        /// <summary>
        /// Optional filters, set after construction, which stay null when none are given.
        /// </summary>
        public GetQueueProcessorsRequestParameters Query { get; set; }
    }
}
