using System;

namespace PriraTor.WebApps.Common.Domain
{
    /// <summary>
    /// Base of the domain events: a new id and the current time when raised; every member is settable so
    /// that events round-trip through JSON in the event store and on the bus.
    /// </summary>
    public abstract class DomainEvent : IDomainEvent
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public Guid AggregateId { get; set; }

        public int Version { get; set; }

        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

        public Guid? CorrelationId { get; set; }
    }
}
