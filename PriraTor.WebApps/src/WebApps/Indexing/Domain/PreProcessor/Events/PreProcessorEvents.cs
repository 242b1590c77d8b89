using System;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Indexing.Domain.PreProcessor.Events
{
    /// <summary>
    /// A pre-processor was made for an item with the stages of its page's pipeline, in order. A
    /// pre-processor made for an item split off by another one's job names that job.
    /// </summary>
    public class Created : DomainEvent
    {
        public Guid ItemId { get; set; }
        public Guid QueueTypeId { get; set; }
        public Guid[] Stages { get; set; }
        public Guid? ParentJobId { get; set; }
    }

    public class StageQueued : DomainEvent
    {
        public Guid StageId { get; set; }
    }

    /// <summary>
    /// A stage began to run as a new job.
    /// </summary>
    public class StageStarted : DomainEvent
    {
        public Guid StageId { get; set; }
        public Guid JobId { get; set; }
    }

    public class Succeeded : DomainEvent
    {
        public Guid StageId { get; set; }
        public Guid JobId { get; set; }
    }

    public class Failed : DomainEvent
    {
        public Guid StageId { get; set; }
        public Guid JobId { get; set; }
        public string Reason { get; set; }
    }

    /// <summary>
    /// The running stage was stopped by a user; the pre-processor waits for a retry or a skip.
    /// </summary>
    public class Cancelled : DomainEvent
    {
        public Guid StageId { get; set; }
        public Guid? JobId { get; set; }
    }

    /// <summary>
    /// A stage was passed over, either by its executor or by a user after it failed.
    /// </summary>
    public class Skipped : DomainEvent
    {
        public Guid StageId { get; set; }
        public Guid? JobId { get; set; }
    }

    /// <summary>
    /// A job of a stage split the item: the listed items were made from it.
    /// </summary>
    public class StageSplit : DomainEvent
    {
        public Guid StageId { get; set; }
        public Guid JobId { get; set; }
        public Guid[] Items { get; set; }
    }
}
