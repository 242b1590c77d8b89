/*
 * Keeps a state for each created item, keyed by the item's id, from its Created event until its
 * Enqueued event removes it. It sends no commands, so the state only records the queue and
 * creation time of items not yet enqueued.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Indexing.Domain.Item.Events;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers.CreateNewItem;
using PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers;

namespace PriraTor.WebApps.Indexing.ProcessManagers.CreateNewItem
{
    /// <summary>
    /// Follows each new item from its creation until it is first enqueued in its queue.
    /// </summary>
    public class CreateItemManagerHandler : IProcessManagerHandler
    {
        private readonly IManagerRepository<CreateItemManager> _repository;

        public CreateItemManagerHandler(IManagerRepository<CreateItemManager> repository)
        {
            _repository = repository;
        }

        public IEnumerable<object> Handle(IDomainEvent @event)
        {
            switch (@event)
            {
                case Created created:
                    // Id and ItemId are both the item's id, so Get and FindByItem find the same
                    // state.
                    _repository.Save(new CreateItemManager
                    {
                        Id = created.AggregateId,
                        ItemId = created.AggregateId,
                        QueueId = created.QueueId,
                        Created = created.Timestamp
                    });
                    break;
                case Enqueued enqueued:
                    // Checking first stops an Enqueued for an item with no state, such as a later
                    // enqueue, from staging a removal that Commit would turn into a needless
                    // delete.
                    if (_repository.Get(enqueued.AggregateId) != null)
                        _repository.Remove(enqueued.AggregateId);
                    break;
            }

            return Enumerable.Empty<object>();
        }
    }
}
