/*
 * Keeps one state per pre-processor, keyed by the pre-processor's id and carrying its item's id,
 * and answers each event with at most one command. Pre-processor events (Created, StageQueued,
 * Succeeded, Skipped) find the state by its id. The item's Indexed and Enqueued events find it
 * through FindByItem. Stages run in the order of Stages, and the state is removed once the item is
 * both indexed and enqueued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Indexing.Domain.Commands.Item;
using PriraTor.WebApps.Indexing.Domain.Commands.PreProcessor;
using PriraTor.WebApps.Indexing.Domain.PreProcessor.Events;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers.PreProcessItem;
using PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers;
using Indexed = PriraTor.WebApps.Indexing.Domain.Item.Events.Indexed;
using Enqueued = PriraTor.WebApps.Indexing.Domain.Item.Events.Enqueued;

namespace PriraTor.WebApps.Indexing.ProcessManagers.PreProcessItem
{
    /// <summary>
    /// Drives an item's pre-processor: queues its stages one after another, runs each queued stage,
    /// and once all have succeeded or been skipped marks the item indexed and enqueues it. A failed
    /// or cancelled stage waits until a user retries or skips it.
    /// </summary>
    public class PreProcessItemManagerHandler : IProcessManagerHandler
    {
        private readonly IManagerRepository<PreProcessItemManager> _repository;

        public PreProcessItemManagerHandler(IManagerRepository<PreProcessItemManager> repository)
        {
            _repository = repository;
        }

        public IEnumerable<object> Handle(IDomainEvent @event)
        {
            switch (@event)
            {
                case Created created:
                {
                    // With no stages, next finds nothing to run and asks at once for the item to
                    // be indexed.
                    var manager = new PreProcessItemManager { Id = created.AggregateId, ItemId = created.ItemId, Stages = created.Stages ?? new Guid[0] };
                    _repository.Save(manager);
                    return next(manager);
                }
                case StageQueued queued:
                    // A stage is executed only when its pre-processor has a state.
                    return _repository.Get(queued.AggregateId) == null
                        ? none()
                        : new object[] { new ExecutePreProcessorStageCommand(queued.AggregateId, queued.StageId) };
                case Succeeded succeeded:
                    return done(succeeded.AggregateId, succeeded.StageId);
                case Skipped skipped:
                    return done(skipped.AggregateId, skipped.StageId);
                case Indexed indexed:
                {
                    var manager = _repository.FindByItem(indexed.AggregateId);
                    // The Indexed flag stops a repeated Indexed event from sending a second
                    // EnqueueItemCommand.
                    if (manager == null || manager.Indexed)
                        return none();
                    manager.Indexed = true;
                    _repository.Save(manager);
                    return new object[] { new EnqueueItemCommand(indexed.AggregateId) };
                }
                case Enqueued enqueued:
                {
                    var manager = _repository.FindByItem(enqueued.AggregateId);
                    // A state not yet marked indexed is kept, so the Indexed event that follows
                    // can still enqueue the item.
                    if (manager != null && manager.Indexed)
                        _repository.Remove(manager.Id);
                    return none();
                }
            }

            // Any other event sends nothing and leaves the state unchanged, so a pre-processor
            // whose current stage neither succeeded nor was skipped stays at that stage.
            return none();
        }

        private IEnumerable<object> done(Guid preProcessorId, Guid stageId)
        {
            var manager = _repository.Get(preProcessorId);
            if (manager == null)
                return none();

            // Distinct keeps a stage that is reported twice from being listed twice in Done.
            manager.Done = manager.Done.Concat(new[] { stageId }).Distinct().ToArray();
            _repository.Save(manager);
            return next(manager);
        }

        private static IEnumerable<object> next(PreProcessItemManager manager)
        {
            // The cast to Guid? makes FirstOrDefault return null, not an empty Guid, once every
            // stage is done. Example: with Stages [A, B], Done [A] queues B, and Done [A, B] gives
            // IndexItemCommand.
            var stage = manager.Stages.Cast<Guid?>().FirstOrDefault(s => !manager.Done.Contains(s.Value));
            return stage == null
                ? new object[] { new IndexItemCommand(manager.ItemId) }
                : new object[] { new QueuePreProcessorStageCommand(manager.Id, stage.Value) };
        }

        private static IEnumerable<object> none() => Enumerable.Empty<object>();
    }
}
