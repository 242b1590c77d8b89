using System;
using MediatR;
using WelroMex.MVC.Models.Indexing;

namespace WelroMex.MVC.Queries.Indexing
{
    /// <summary>
    /// Request for the latest processor runs of a queue; the queue id must be a GUID.
    /// </summary>
    public class ProcessingSummaryQuery : IRequest<ProcessingSummary>
    {
        public ProcessingSummaryQuery(string pageId, string queueId)
        {
            PageId = pageId;
            if (!Guid.TryParse(queueId, out var queue))
                throw new ArgumentException("Queue id must be a GUID", nameof(queueId));
            QueueId = queue;
        }

        public string PageId { get; }

        public Guid QueueId { get; }
    }
}
