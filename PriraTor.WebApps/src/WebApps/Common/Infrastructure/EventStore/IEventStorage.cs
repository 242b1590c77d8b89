using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Common.Infrastructure.EventStore
{
    /// <summary>
    /// Append-only store of the events of many aggregates, in the order they were saved.
    /// </summary>
    public interface IEventStorage<TEvent>
    {
        /// <summary>
        /// The history of one aggregate, oldest first.
        /// </summary>
        IEnumerable<TEvent> GetEvents(Guid id);

        void BeginTransaction();

        /// <summary>
        /// Appends the provider's changes, stamped with the correlation id, within the open transaction.
        /// </summary>
        void Save(IEventProvider<TEvent> eventProvider, Guid? correlationId = null);

        Task Commit(CancellationToken ct);

        void Rollback();

        Task<long> GetEventCount(CancellationToken cancellationToken);

        /// <summary>
        /// Number of events saved after the event with this id; all events when the id is null.
        /// </summary>
        Task<long> GetEventCountSince(Guid? id = null, CancellationToken cancellationToken = new CancellationToken());

        Task<IEnumerable<TEvent>> GetEvents(long skip = 0, long take = 0);

        /// <summary>
        /// Up to <paramref name="take"/> events saved after the event with this id (from the start when null).
        /// </summary>
        Task<IEnumerable<TEvent>> GetEventsSince(Guid? id = null, long take = 0);
    }
}
