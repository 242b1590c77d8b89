/*
 * Events of a processor's life. Created carries everything needed to rebuild it: the item, page,
 * action, ordered stages and the user's payload. The other events carry only a stage id, and a
 * reason on failure, or nothing besides the base event.
 */
using System;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Indexing.Domain.Processor.Events
{
    /// <summary>
    /// A processor was made to run an action's stages, in order, on an item.
    /// </summary>
    public class Created : DomainEvent
    {
        public Guid ItemId { get; set; }
        public string PageId { get; set; }
        public string ActionId { get; set; }
        public Guid[] Stages { get; set; }
        /// <summary>
        /// Stored with the event, so a replayed processor gets the same payload back.
        /// </summary>
        public ProcessPayload Payload { get; set; }
    }

    public class Started : DomainEvent
    {
    }

    public class StageStarted : DomainEvent
    {
        public Guid StageId { get; set; }
    }

    public class StageCompleted : DomainEvent
    {
        public Guid StageId { get; set; }
    }

    public class StageFailed : DomainEvent
    {
        public Guid StageId { get; set; }
        public string Reason { get; set; }
    }

    public class Completed : DomainEvent
    {
    }

    public class Failed : DomainEvent
    {
    }
}
