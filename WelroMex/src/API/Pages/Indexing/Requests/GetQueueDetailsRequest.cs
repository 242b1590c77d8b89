/*
 * Request for one queue's details, keeping the id as a string whichever constructor is used.
 */
using System;
using WelroMex.API.Pages.Indexing.Models;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class GetQueueDetailsRequest : IRequest<QueueDetails>
    {
        public string QueueId { get; }

        public GetQueueDetailsRequest(string queueId)
        {
            QueueId = queueId;
        }

        /// <summary>
        /// Guid.ToString gives the hyphenated 36-character form, 32 hex digits and four hyphens.
        /// </summary>
        public GetQueueDetailsRequest(Guid queueId)
        {
            QueueId = queueId.ToString();
        }
    }
}
