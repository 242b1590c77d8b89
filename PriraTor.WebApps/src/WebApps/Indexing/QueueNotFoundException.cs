using System;

namespace PriraTor.WebApps.Indexing
{
    /// <summary>
    /// The queue does not exist, or the user may not see it.
    /// </summary>
    public class QueueNotFoundException : Exception
    {
        public QueueNotFoundException(Guid? queueId) : base($"Queue {queueId} could not be found")
        {
            QueueId = queueId;
        }

        public Guid? QueueId { get; }
    }
}
