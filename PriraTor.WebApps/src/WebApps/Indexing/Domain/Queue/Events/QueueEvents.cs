using System;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Indexing.Domain.Queue.Events
{
    /// <summary>
    /// A queue of a queue type was opened under a name (a personal queue is named after its user).
    /// </summary>
    public class Opened : DomainEvent
    {
        public Guid QueueType { get; set; }
        public string Name { get; set; }
    }

    public class Suspended : DomainEvent
    {
    }

    public class Resumed : DomainEvent
    {
    }

    public class Closed : DomainEvent
    {
    }
}
