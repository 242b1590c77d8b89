/*
 * Keeps one ProcessItemManager record per processor and answers each processor event with the
 * messages that move that processor on. A Created event stores the record with its stage list and
 * asks for a start. Started and every StageCompleted run next, which picks the first stage not in
 * Done. StageFailed asks for a fail, and Completed and Failed remove the record. An event whose
 * processor has no stored record produces no messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Indexing.Domain.Commands.Processor;
using PriraTor.WebApps.Indexing.Domain.Processor.Events;
using PriraTor.WebApps.Indexing.Domain.ProcessManagers.ProcessItem;
using PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers;
using PriraTor.WebApps.Indexing.ProcessManagers.Processing.Requests;

namespace PriraTor.WebApps.Indexing.ProcessManagers.ProcessItem
{
    /// <summary>
    /// Drives a processor: starts it, runs its stages one after another, completes it after the
    /// last (charging the run to the indexing quota) or fails it at the first failing stage.
    /// </summary>
    public class ProcessItemManagerHandler : IProcessManagerHandler
    {
        /// <summary>
        /// The records are keyed by the processor's aggregate id.
        /// </summary>
        private readonly IManagerRepository<ProcessItemManager> _repository;

        public ProcessItemManagerHandler(IManagerRepository<ProcessItemManager> repository)
        {
            _repository = repository;
        }

        /// <summary>
        /// Returns the commands or requests to dispatch. Any other event type gets an empty
        /// sequence.
        /// </summary>
        public IEnumerable<object> Handle(IDomainEvent @event)
        {
            switch (@event)
            {
                case Created created:
                    // Null stages become an empty list, so a processor with no stages goes
                    // straight to CompleteProcessorCommand when Started reaches next.
                    _repository.Save(new ProcessItemManager { Id = created.AggregateId, ItemId = created.ItemId, Stages = created.Stages ?? new Guid[0] });
                    return new object[] { new StartProcessorCommand(created.AggregateId) };
                case Started started:
                {
                    var manager = _repository.Get(started.AggregateId);
                    return manager == null ? none() : next(manager);
                }
                case StageCompleted completed:
                {
                    var manager = _repository.Get(completed.AggregateId);
                    if (manager == null)
                        return none();
                    // Distinct keeps a repeated StageCompleted from adding a stage twice. For
                    // example, Done [A] followed by completed A is still [A].
                    manager.Done = manager.Done.Concat(new[] { completed.StageId }).Distinct().ToArray();
                    _repository.Save(manager);
                    // The record is saved before next reads it, so a completion that arrives later
                    // sees the updated Done list.
                    return next(manager);
                }
                case StageFailed failed:
                    // The record stays in place here, and the Failed event that follows removes
                    // it.
                    return _repository.Get(failed.AggregateId) == null
                        ? none()
                        : new object[] { new FailProcessorCommand(failed.AggregateId) };
                case Completed completed:
                    if (_repository.Get(completed.AggregateId) == null)
                        return none();
                    // After removal, any later event for this id finds no record and yields
                    // nothing.
                    _repository.Remove(completed.AggregateId);
                    return new object[] { new ConsumeProcessorIndexingQuotaRequest(completed.AggregateId) };
                case Failed failed:
                    // A Failed event only cleans up and emits no further messages.
                    if (_repository.Get(failed.AggregateId) != null)
                        _repository.Remove(failed.AggregateId);
                    return none();
            }

            return none();
        }

        /// <summary>
        /// Stages run in the order of Stages, not the order in which they completed. With Stages
        /// [A,B,C] and Done [A,C], the result is B. The cast to Guid? makes FirstOrDefault return
        /// null once all stages are done, rather than Guid.Empty, which could be a real stage id.
        /// </summary>
        private static IEnumerable<object> next(ProcessItemManager manager)
        {
            var stage = manager.Stages.Cast<Guid?>().FirstOrDefault(s => !manager.Done.Contains(s.Value));
            return stage == null
                ? new object[] { new CompleteProcessorCommand(manager.Id) }
                : new object[] { new ExecuteProcessorStageCommand(manager.Id, stage.Value) };
        }

        private static IEnumerable<object> none() => Enumerable.Empty<object>();
    }
}
