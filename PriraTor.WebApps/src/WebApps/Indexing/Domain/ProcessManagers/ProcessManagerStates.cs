using System;

namespace PriraTor.WebApps.Indexing.Domain.ProcessManagers
{
    /// <summary>
    /// The stored state of one running process manager, keyed by the aggregate it follows, with the
    /// item it works for.
    /// </summary>
    public abstract class ProcessManagerState
    {
        public Guid Id { get; set; }

        public Guid ItemId { get; set; }
    }
}

namespace PriraTor.WebApps.Indexing.Domain.ProcessManagers.CreateNewItem
{
    /// <summary>
    /// Follows a new item (by its id) until it is first enqueued.
    /// </summary>
    public class CreateItemManager : ProcessManagerState
    {
        public Guid QueueId { get; set; }

        public DateTimeOffset Created { get; set; }
    }
}

namespace PriraTor.WebApps.Indexing.Domain.ProcessManagers.PreProcessItem
{
    /// <summary>
    /// Follows a pre-processor (by its id) until its item is indexed and enqueued.
    /// </summary>
    public class PreProcessItemManager : ProcessManagerState
    {
        public Guid[] Stages { get; set; } = new Guid[0];

        public Guid[] Done { get; set; } = new Guid[0];

        public bool Indexed { get; set; }
    }
}

namespace PriraTor.WebApps.Indexing.Domain.ProcessManagers.ProcessItem
{
    /// <summary>
    /// Follows a processor (by its id) until it has completed or failed.
    /// </summary>
    public class ProcessItemManager : ProcessManagerState
    {
        public Guid[] Stages { get; set; } = new Guid[0];

        public Guid[] Done { get; set; } = new Guid[0];
    }
}
