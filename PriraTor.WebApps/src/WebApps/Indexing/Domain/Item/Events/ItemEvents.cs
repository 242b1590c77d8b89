using System;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Indexing.Domain.Item.Events
{
    /// <summary>
    /// An item was made for a file in a queue; it becomes visible there once enqueued.
    /// </summary>
    public class Created : DomainEvent
    {
        public Guid QueueId { get; set; }
        public Guid FileId { get; set; }
        public string User { get; set; }
    }

    /// <summary>
    /// Pre-processing of the item has finished.
    /// </summary>
    public class Indexed : DomainEvent
    {
    }

    /// <summary>
    /// The item is (again) available for work in its queue.
    /// </summary>
    public class Enqueued : DomainEvent
    {
        public Guid QueueId { get; set; }
    }

    public class Claimed : DomainEvent
    {
        public string User { get; set; }
    }

    public class ClaimReleased : DomainEvent
    {
        public string User { get; set; }
    }

    /// <summary>
    /// The item was moved (routed) from one queue to another.
    /// </summary>
    public class Moved : DomainEvent
    {
        public Guid SourceQueueId { get; set; }
        public Guid TargetQueueId { get; set; }
        public string User { get; set; }
    }

    /// <summary>
    /// A processor started work on the item.
    /// </summary>
    public class ProcessingStarted : DomainEvent
    {
        public Guid ProcessorId { get; set; }
    }

    public class Completed : DomainEvent
    {
        public Guid? ProcessorId { get; set; }
    }

    public class Deleted : DomainEvent
    {
        public Guid? ProcessorId { get; set; }
    }

    /// <summary>
    /// Other items were merged into this one.
    /// </summary>
    public class ItemsMerged : DomainEvent
    {
        public Guid[] Sources { get; set; }
    }

    /// <summary>
    /// This item was merged into another and leaves its queue.
    /// </summary>
    public class MergedInto : DomainEvent
    {
        public Guid TargetId { get; set; }
    }

    /// <summary>
    /// New items were split off this one.
    /// </summary>
    public class Split : DomainEvent
    {
        public Guid[] Items { get; set; }
        public string User { get; set; }
    }
}
