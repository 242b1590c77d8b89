using System;

namespace PriraTor.WebApps.Administration.Pages.Indexing
{
    public interface IQueueType
    {
        Guid Id { get; }

        string Name { get; }

        /// <summary>
        /// Removed from the page but kept for the items still in its queues.
        /// </summary>
        bool Deleted { get; }
    }
}
