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

        /// <summary>
        /// New work of the page goes to a queue of this type.
        /// </summary>
        bool Default { get; }
    }
}
