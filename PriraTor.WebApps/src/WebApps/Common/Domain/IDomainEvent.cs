using System;

namespace PriraTor.WebApps.Common.Domain
{
    /// <summary>
    /// Something that happened to an aggregate; stored in the event store and published on the bus.
    /// </summary>
    public interface IDomainEvent
    {
        Guid Id { get; }

        /// <summary>
        /// The aggregate (event provider) that raised the event.
        /// </summary>
        Guid AggregateId { get; set; }

        /// <summary>
        /// Position of the event in its aggregate's history, starting at 1.
        /// </summary>
        int Version { get; set; }

        DateTimeOffset Timestamp { get; }

        Guid? CorrelationId { get; set; }
    }
}
