/*
 * Runs one action's stages on one item as an event-sourced aggregate. It moves from Queued,
 * through Processing, to Completed or Failed, and keeps a status for each stage alongside.
 * Commands check their preconditions and record an event through ApplyChange; the matching Apply
 * method changes the state. Stage events only change that stage's status. The processor as a whole
 * finishes only through Complete or Fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Indexing.Domain.Processor.Events;

namespace PriraTor.WebApps.Indexing.Domain.Processor
{
    /// <summary>
    /// Runs the stages of one action on one item, one after another; the first failing stage fails
    /// the processor.
    /// </summary>
    public class Processor : AggregateRoot
    {
        private readonly List<Guid> _stages = new List<Guid>();
        private readonly Dictionary<Guid, StageStatus> _status = new Dictionary<Guid, StageStatus>();

        private Processor()
        {
        }

        public Guid ItemId { get; private set; }

        public string PageId { get; private set; }

        public string ActionId { get; private set; }

        public ProcessPayload Payload { get; private set; }

        public IReadOnlyList<Guid> Stages => _stages;

        public ProcessorStatus Status { get; private set; }

        public StageStatus StatusOf(Guid stageId) => _status.TryGetValue(stageId, out var status) ? status : StageStatus.Pending;

        /// <summary>
        /// The first stage that has not completed; null once all have.
        /// </summary>
        public Guid? NextStage => _stages.Cast<Guid?>().FirstOrDefault(s => StatusOf(s.Value) != StageStatus.Succeeded);

        public static Processor Create(Guid itemId, string pageId, string actionId, IEnumerable<Guid> stages, ProcessPayload payload)
        {
            var processor = new Processor { Id = Guid.NewGuid() };
            processor.ApplyChange(new Created { ItemId = itemId, PageId = pageId, ActionId = actionId, Stages = stages.ToArray(), Payload = payload });
            return processor;
        }

        public void Start()
        {
            // Only the first call from Queued records Started; later calls do nothing.
            if (Status != ProcessorStatus.Queued)
                return;
            ApplyChange(new Started());
        }

        public void StartStage(Guid stageId)
        {
            // A stage can be started while the processor is still Queued; only a finished
            // processor refuses it.
            guardRunning(stageId);
            ApplyChange(new StageStarted { StageId = stageId });
        }

        public void CompleteStage(Guid stageId)
        {
            guardRunning(stageId);
            ApplyChange(new StageCompleted { StageId = stageId });
        }

        public void FailStage(Guid stageId, string reason)
        {
            guardRunning(stageId);
            // Marks only the stage; the processor's status changes only through Fail.
            ApplyChange(new StageFailed { StageId = stageId, Reason = reason });
        }

        public void Complete()
        {
            // Only a repeat of the same outcome is ignored; Complete after Fail still records
            // Completed, and the same holds the other way round.
            if (Status == ProcessorStatus.Completed)
                return;
            ApplyChange(new Completed());
        }

        public void Fail()
        {
            if (Status == ProcessorStatus.Failed)
                return;
            ApplyChange(new Failed());
        }

        private void guardRunning(Guid stageId)
        {
            if (Status == ProcessorStatus.Completed || Status == ProcessorStatus.Failed)
                throw new InvalidOperationException($"Processor {Id} has finished");
            if (!_stages.Contains(stageId))
                throw new InvalidOperationException($"Stage {stageId} is not part of processor {Id}");
        }

        private void Apply(Created e)
        {
            // An empty AggregateId keeps the id assigned in Create.
            Id = e.AggregateId == Guid.Empty ? Id : e.AggregateId;
            ItemId = e.ItemId;
            PageId = e.PageId;
            ActionId = e.ActionId;
            Payload = e.Payload;
            _stages.AddRange(e.Stages ?? new Guid[0]);
            // Every new processor starts Queued, which is the state Start requires.
            Status = ProcessorStatus.Queued;
        }

        private void Apply(Started e) => Status = ProcessorStatus.Processing;

        private void Apply(StageStarted e) => _status[e.StageId] = StageStatus.Running;

        private void Apply(StageCompleted e) => _status[e.StageId] = StageStatus.Succeeded;

        private void Apply(StageFailed e) => _status[e.StageId] = StageStatus.Failed;

        private void Apply(Completed e) => Status = ProcessorStatus.Completed;

        private void Apply(Failed e) => Status = ProcessorStatus.Failed;
    }
}
