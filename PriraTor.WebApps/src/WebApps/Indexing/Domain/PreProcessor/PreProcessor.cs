/*
 * Runs one item's pre-processing pipeline as an event-sourced aggregate. Each public command
 * records an event through ApplyChange, and the private Apply method for that event type sets the
 * state. Progress lives in three places: the per-stage status map, CurrentStage and CurrentJob.
 * The usual order is QueueStage, then StartStage (which hands out the job id), then Finish with
 * that job id. Cancel, Skip and Retry let a user step in after a stage stops. Matching a job id
 * against CurrentJob lets outcomes from superseded jobs be dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Indexing.Domain.PreProcessor.Events;

namespace PriraTor.WebApps.Indexing.Domain.PreProcessor
{
    /// <summary>
    /// Runs the pre-processing pipeline of one item: its stages one after another, each run as a
    /// job. A failed or cancelled stage waits for a retry or a skip.
    /// </summary>
    public class PreProcessor : AggregateRoot
    {
        /// <summary>
        /// Stage ids in pipeline order, filled once from the Created event.
        /// </summary>
        private readonly List<Guid> _stages = new List<Guid>();
        /// <summary>
        /// Holds only stages that have had an event; any other stage reads as Pending through
        /// StatusOf.
        /// </summary>
        private readonly Dictionary<Guid, StageStatus> _status = new Dictionary<Guid, StageStatus>();

        private PreProcessor()
        {
        }

        public Guid ItemId { get; private set; }

        public Guid QueueTypeId { get; private set; }

        public Guid? ParentJobId { get; private set; }

        public IReadOnlyList<Guid> Stages => _stages;

        public Guid? CurrentStage { get; private set; }

        public Guid? CurrentJob { get; private set; }

        /// <summary>
        /// Any id without an entry reads as Pending, including ids that are not among the stages.
        /// </summary>
        public StageStatus StatusOf(Guid stageId) => _status.TryGetValue(stageId, out var status) ? status : StageStatus.Pending;

        /// <summary>
        /// The first stage that has not succeeded or been skipped; null when all are done.
        /// </summary>
        public Guid? NextStage => _stages.Cast<Guid?>().FirstOrDefault(s => StatusOf(s.Value) != StageStatus.Succeeded && StatusOf(s.Value) != StageStatus.Skipped);

        /// <summary>
        /// Also true for a pre-processor created with no stages.
        /// </summary>
        public bool IsComplete => NextStage == null;

        public static PreProcessor Create(Guid itemId, Guid queueTypeId, IEnumerable<Guid> stages, Guid? parentJobId = null)
        {
            // The id is set before the Created event is applied, so Apply(Created) can keep it
            // when the event carries no aggregate id.
            var preProcessor = new PreProcessor { Id = Guid.NewGuid() };
            preProcessor.ApplyChange(new Created { ItemId = itemId, QueueTypeId = queueTypeId, Stages = stages.ToArray(), ParentJobId = parentJobId });
            return preProcessor;
        }

        public void QueueStage(Guid stageId)
        {
            // Only membership is checked, not the stage's status.
            guardStage(stageId);
            ApplyChange(new StageQueued { StageId = stageId });
        }

        public Guid StartStage(Guid stageId)
        {
            guardStage(stageId);
            // A fresh job id on every start; Finish only accepts an outcome carrying this id while
            // it is still CurrentJob.
            var jobId = Guid.NewGuid();
            ApplyChange(new StageStarted { StageId = stageId, JobId = jobId });
            return jobId;
        }

        /// <summary>
        /// Records the outcome of a job. An outcome for a job that is no longer the running one (a
        /// cancelled job finishing late) is ignored.
        /// </summary>
        public void Finish(Guid stageId, Guid jobId, StageStatus outcome, string reason = null)
        {
            // After StageQueued or Cancelled, CurrentJob is null, so every outcome is dropped
            // until the next StartStage.
            if (CurrentJob != jobId || CurrentStage != stageId)
                return;

            switch (outcome)
            {
                case StageStatus.Succeeded:
                    ApplyChange(new Succeeded { StageId = stageId, JobId = jobId });
                    break;
                case StageStatus.Skipped:
                    ApplyChange(new Skipped { StageId = stageId, JobId = jobId });
                    break;
                // Any outcome other than Succeeded or Skipped (Failed, Cancelled, Pending, ...) is
                // recorded as Failed.
                default:
                    ApplyChange(new Failed { StageId = stageId, JobId = jobId, Reason = reason });
                    break;
            }
        }

        public void Cancel()
        {
            // CurrentStage is still set after Failed and Cancelled, so Cancel only throws once a
            // stage has finished or was skipped, or before any stage was queued.
            var stage = CurrentStage ?? throw new InvalidOperationException("No stage is running");
            ApplyChange(new Cancelled { StageId = stage, JobId = CurrentJob });
        }

        /// <summary>
        /// Passes over the stage that stopped (failed, cancelled or still running).
        /// </summary>
        public void Skip()
        {
            // Takes the first stage that is not done, not CurrentStage. For example, with A
            // Succeeded and B Failed, B is skipped. JobId may be null when no job is running.
            var stage = NextStage ?? throw new InvalidOperationException("Pre-processor has no stage left to skip");
            ApplyChange(new Skipped { StageId = stage, JobId = CurrentJob });
        }

        /// <summary>
        /// Queues a stage again; only a stage that failed, was cancelled or completed can be
        /// retried.
        /// </summary>
        public void Retry(Guid stageId)
        {
            guardStage(stageId);
            var status = StatusOf(stageId);
            // Every other status can be queued again, Succeeded and Skipped included; such a stage
            // then counts as not done, so NextStage can fall back to it.
            if (status == StageStatus.Running || status == StageStatus.Queued)
                throw new InvalidOperationException("Stage is already running");
            ApplyChange(new StageQueued { StageId = stageId });
        }

        /// <summary>
        /// Records the items one job split off; no stage or job check is made here.
        /// </summary>
        public void SplitStage(Guid stageId, Guid jobId, Guid[] items) => ApplyChange(new StageSplit { StageId = stageId, JobId = jobId, Items = items });

        private void guardStage(Guid stageId)
        {
            if (!_stages.Contains(stageId))
                throw new InvalidOperationException($"Stage {stageId} is not part of pre-processor {Id}");
        }

        private void Apply(Created e)
        {
            // An empty AggregateId keeps the id assigned in Create.
            Id = e.AggregateId == Guid.Empty ? Id : e.AggregateId;
            ItemId = e.ItemId;
            QueueTypeId = e.QueueTypeId;
            ParentJobId = e.ParentJobId;
            _stages.AddRange(e.Stages ?? new Guid[0]);
        }

        private void Apply(StageQueued e)
        {
            _status[e.StageId] = StageStatus.Queued;
            CurrentStage = e.StageId;
            // Clearing the job means a job of an earlier run of this stage can no longer report an
            // outcome.
            CurrentJob = null;
        }

        private void Apply(StageStarted e)
        {
            _status[e.StageId] = StageStatus.Running;
            CurrentStage = e.StageId;
            CurrentJob = e.JobId;
        }

        private void Apply(Succeeded e) => finish(e.StageId, StageStatus.Succeeded);

        private void Apply(Failed e)
        {
            _status[e.StageId] = StageStatus.Failed;
            // CurrentStage stays on the failed stage; only the job is cleared, so its late
            // outcomes are ignored.
            CurrentJob = null;
        }

        private void Apply(Cancelled e)
        {
            _status[e.StageId] = StageStatus.Cancelled;
            CurrentJob = null;
        }

        private void Apply(Skipped e) => finish(e.StageId, StageStatus.Skipped);

        /// <summary>
        /// Shared by Succeeded and Skipped: the stage is done and nothing is current until the next
        /// stage is queued.
        /// </summary>
        private void finish(Guid stageId, StageStatus status)
        {
            _status[stageId] = status;
            CurrentStage = null;
            CurrentJob = null;
        }
    }
}
