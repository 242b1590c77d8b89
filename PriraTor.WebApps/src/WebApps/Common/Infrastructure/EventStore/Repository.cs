using System;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Common.Infrastructure.EventStore
{
    public interface IRepository<TEvent>
    {
        /// <summary>
        /// The aggregate with this id, or null when it has no history.
        /// </summary>
        T Get<T>(Guid id) where T : class, IEventProvider<TEvent>;

        void Add(IEventProvider<TEvent> aggregate);

        IEventStoreUnitOfWork<TEvent> UnitOfWork { get; }
    }

    /// <summary>
    /// Aggregates of one event store, tracked by the unit of work it was built with.
    /// </summary>
    public class Repository<TEvent> : IRepository<TEvent>
    {
        private readonly IEventStoreUnitOfWork<TEvent> _unitOfWork;

        public Repository(IEventStoreUnitOfWork<TEvent> unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        public IEventStoreUnitOfWork<TEvent> UnitOfWork => _unitOfWork;

        public T Get<T>(Guid id) where T : class, IEventProvider<TEvent> => _unitOfWork.Load<T>(id);

        public void Add(IEventProvider<TEvent> aggregate) => _unitOfWork.Register(aggregate);
    }
}
