/*
 * Tracks aggregates through an identity map, so that one aggregate id yields one instance per unit
 * of work, and commits their events first to storage in one transaction, then onto the bus.
 * Aggregates are marked committed only after storage has succeeded and their events have been
 * queued. A bus that is itself a unit of work is committed last.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.Bus;
using Serilog;

namespace PriraTor.WebApps.Common.Infrastructure.EventStore
{
    /// <summary>
    /// Loads aggregates through the identity map and, on Commit, saves the changes of every registered
    /// aggregate in one storage transaction, then publishes them on the bus.
    /// </summary>
    public class EventStoreUnitOfWork<TEvent> : IEventStoreUnitOfWork<TEvent>
    {
        private readonly IEventStorage<TEvent> _storage;
        private readonly IIdentityMap<TEvent> _identityMap;
        private readonly IBus _bus;
        private readonly ILogger _logger = Log.ForContext<EventStoreUnitOfWork<TEvent>>();

        public EventStoreUnitOfWork(IEventStorage<TEvent> storage, IIdentityMap<TEvent> identityMap, IBus bus)
        {
            _storage = storage;
            _identityMap = identityMap;
            _bus = bus;
        }

        public void Register(IEventProvider<TEvent> eventProvider) => _identityMap.Add(eventProvider);

        public T Load<T>(Guid id) where T : class, IEventProvider<TEvent>
        {
            // A map entry of another type falls through to loading from storage.
            if (_identityMap.Find(id) is T known)
                return known;

            var history = _storage.GetEvents(id).ToList();
            if (!history.Any())
                return null;

            // The true flag allows a non-public parameterless constructor.
            var aggregate = (T)Activator.CreateInstance(typeof(T), true);
            aggregate.LoadFromHistory(history);
            _identityMap.Add(aggregate);
            return aggregate;
        }

        public async Task Commit(CancellationToken ct, Guid? correlationId = null)
        {
            // Only aggregates with pending events are saved; when there are no changes, no storage
            // transaction is opened at all.
            var changed = _identityMap.All.Where(provider => provider.GetChanges().Any()).ToList();
            if (!changed.Any())
                return;

            _storage.BeginTransaction();
            try
            {
                foreach (var provider in changed)
                    _storage.Save(provider, correlationId);
                await _storage.Commit(ct);
            }
            catch (Exception ex)
            {
                // After a failed store the aggregates keep their pending events, since they are
                // never marked committed.
                _logger.Error(ex, "Failed to store events, rolling back");
                _storage.Rollback();
                throw;
            }

            foreach (var provider in changed)
            {
                // Publishing follows the storage commit, so only stored events reach the bus;
                // marking them committed afterwards moves each Version past them.
                _bus.Publish(provider.GetChanges().Cast<object>());
                provider.MarkChangesAsCommitted();
            }

            if (_bus is IUnitOfWork busUnitOfWork)
                await busUnitOfWork.Commit(ct, correlationId);
        }

        public void Rollback()
        {
            // Clearing the map makes the next Load rebuild aggregates from storage, which drops
            // their pending changes.
            _identityMap.Clear();
            (_bus as IUnitOfWork)?.Rollback();
        }
    }
}
