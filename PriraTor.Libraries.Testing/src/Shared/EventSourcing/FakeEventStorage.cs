/*
 * In-memory event store for tests. Save appends each change from a provider, tagged with the
 * provider's Id, to one list, and the read methods filter or page that list in save order.
 * BeginTransaction, Commit and Rollback do nothing, so saved events are visible at once and are
 * never undone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;

namespace PriraTor.Libraries.Testing.Shared.EventSourcing
{
    public class FakeEventStorage : IEventStorage<IDomainEvent>
    {
        private readonly List<Tuple<Guid, IDomainEvent>> _events = new List<Tuple<Guid, IDomainEvent>>();

        public IEnumerable<IDomainEvent> GetEvents(Guid id)
        {
            // The query is lazy, so it reflects Saves made before it is enumerated, not only those
            // made before the call.
            return _events.Where(tuple => tuple.Item1 == id)
                .Select(tuple => tuple.Item2);
        }

        public void BeginTransaction()
        {
        }

        public void Save(IEventProvider<IDomainEvent> eventProvider, Guid? correlationId = null)
        {
            foreach (var @event in eventProvider.GetChanges())
            {
                // Overwrites the event's own CorrelationId, setting it to null when none is given.
                @event.CorrelationId = correlationId;
                _events.Add(new Tuple<Guid, IDomainEvent>(eventProvider.Id, @event));
            }
        }

        public Task Commit(CancellationToken ct)
        {
            return Task.CompletedTask;
        }

        public void Rollback()
        {
        }

        public Task<long> GetEventCount(CancellationToken cancellationToken)
        {
            return Task.FromResult(_events.LongCount());
        }

        public Task<long> GetEventCountSince(Guid? id = null, CancellationToken cancellationToken = new CancellationToken())
        {
            // Throws NotSupportedException, so tests that depend on this call fail.
            throw new NotSupportedException();
        }

        public Task<IEnumerable<IDomainEvent>> GetEvents(long skip = 0, long take = 0)
        {
            // Pages by position in save order: with 10 events, skip 2 and take 3 return the third
            // to the fifth. The default take of 0 returns nothing, and the result stays lazy over
            // the list.
            return Task.FromResult(_events.Skip((int)skip).Take((int)take).Select(tuple=>tuple.Item2));
        }

        public Task<IEnumerable<IDomainEvent>> GetEventsSince(Guid? id = null, long take = 0)
        {
            // Throws NotSupportedException like GetEventCountSince.
            throw new NotSupportedException();
        }
    }
}
