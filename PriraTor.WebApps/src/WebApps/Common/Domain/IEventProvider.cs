using System;
using System.Collections.Generic;

namespace PriraTor.WebApps.Common.Domain
{
    /// <summary>
    /// An aggregate whose state is the replay of its events.
    /// </summary>
    public interface IEventProvider<TEvent>
    {
        Guid Id { get; }

        /// <summary>
        /// Version of the last stored event, 0 for a new aggregate.
        /// </summary>
        int Version { get; }

        /// <summary>
        /// Events raised since the aggregate was loaded or last committed.
        /// </summary>
        IEnumerable<TEvent> GetChanges();

        void MarkChangesAsCommitted();

        void LoadFromHistory(IEnumerable<TEvent> history);
    }
}
