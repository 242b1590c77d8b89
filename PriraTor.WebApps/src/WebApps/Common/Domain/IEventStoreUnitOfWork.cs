using System;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Common.Domain
{
    /// <summary>
    /// Collects the aggregates changed in one piece of work and stores and publishes their events together.
    /// </summary>
    public interface IEventStoreUnitOfWork<TEvent>
    {
        void Register(IEventProvider<TEvent> eventProvider);

        /// <summary>
        /// The aggregate already in this unit of work, else rebuilt from its stored history; null when it
        /// has none.
        /// </summary>
        T Load<T>(Guid id) where T : class, IEventProvider<TEvent>;

        Task Commit(CancellationToken ct, Guid? correlationId = null);

        void Rollback();
    }
}
