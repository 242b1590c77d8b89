/*
 * Turns each indexing domain event into changes on rows tracked by the context, without saving.
 * Apply chooses a handler by the event's type, and event types with no case change nothing. Create
 * handlers return early when the row already exists, and change handlers load the aggregate's row
 * and skip when it is missing. File contents touched by merges, splits or a successful
 * pre-processing stage are flagged Stale for the cached files updater. Pre-processor stage events
 * update the stage, its job and the whole run, and can move the item into or out of FailedToIndex.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Indexing.Domain.Processor;
using ItemEvents = PriraTor.WebApps.Indexing.Domain.Item.Events;
using QueueEvents = PriraTor.WebApps.Indexing.Domain.Queue.Events;
using PreProcessorEvents = PriraTor.WebApps.Indexing.Domain.PreProcessor.Events;
using ProcessorEvents = PriraTor.WebApps.Indexing.Domain.Processor.Events;

namespace PriraTor.WebApps.Indexing.ReadModel
{
    /// <summary>
    /// Applies one indexing event to the read model tracked by a context; the caller saves.
    /// Events of rows that are not (or no longer) in the read model are passed over.
    /// </summary>
    internal class ReadProjection
    {
        private readonly IndexingReadContext _context;

        public ReadProjection(IndexingReadContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The returned task does lookups against the database, so the caller must await it before
        /// saving.
        /// </summary>
        public Task Apply(IDomainEvent @event, CancellationToken ct)
        {
            switch (@event)
            {
                case QueueEvents.Opened e: return opened(e, ct);
                case QueueEvents.Suspended e: return queue(e, q => q.Status = QueueStatus.Suspended, ct);
                case QueueEvents.Resumed e: return queue(e, q => q.Status = QueueStatus.Open, ct);
                case QueueEvents.Closed e: return queue(e, q => q.Status = QueueStatus.Closed, ct);

                case ItemEvents.Created e: return created(e, ct);
                case ItemEvents.Enqueued e: return item(e, async i =>
                {
                    i.Status = ItemStatus.Active;
                    // If the target queue is not in the read model, the item keeps its current
                    // queue.
                    i.Queue = await _context.Queues.FindAsync(new object[] { e.QueueId }, ct) ?? i.Queue;
                }, ct);
                case ItemEvents.Claimed e: return item(e, async i =>
                {
                    // Loading first means a repeat claim overwrites the existing row's user and
                    // time instead of adding a second claim for the item.
                    await _context.Entry(i).Reference(d => d.Claimed).LoadAsync(ct);
                    if (i.Claimed == null)
                        i.Claimed = new ClaimedDto();
                    i.Claimed.UserId = e.User;
                    i.Claimed.Timestamp = e.Timestamp;
                }, ct);
                case ItemEvents.ClaimReleased e: return item(e, i => release(i, ct), ct);
                // The queue changes before the claim is released, and both changes are saved
                // together by the caller.
                case ItemEvents.Moved e: return item(e, async i =>
                {
                    i.Queue = await _context.Queues.FindAsync(new object[] { e.TargetQueueId }, ct) ?? i.Queue;
                    await release(i, ct);
                }, ct);
                case ItemEvents.ProcessingStarted e: return item(e, i => status(i, ItemStatus.Processing), ct);
                // These three end the item and drop its claim; they are the statuses that
                // QueryHandlers counts as finished.
                case ItemEvents.Completed e: return item(e, i => finish(i, ItemStatus.Completed, ct), ct);
                case ItemEvents.Deleted e: return item(e, i => finish(i, ItemStatus.Deleted, ct), ct);
                case ItemEvents.MergedInto e: return item(e, i => finish(i, ItemStatus.Merged, ct), ct);
                // Merging and splitting change the item's file, so its cached name and size are
                // marked to be read again.
                case ItemEvents.ItemsMerged e: return item(e, i => stale(i, ct), ct);
                case ItemEvents.Split e: return item(e, i => stale(i, ct), ct);

                case PreProcessorEvents.Created e: return preProcessorCreated(e, ct);
                // Queuing a stage puts the whole run back to Queued and clears Finished, and an
                // item in FailedToIndex goes back to Created.
                case PreProcessorEvents.StageQueued e: return preStage(e, e.StageId, null, (p, s, j) =>
                {
                    s.Status = PreProcessorStageStatus.Queued;
                    p.Status = PreProcessorStatus.Queued;
                    p.Finished = null;
                    if (p.Item.Status == ItemStatus.FailedToIndex)
                        p.Item.Status = ItemStatus.Created;
                }, ct);
                case PreProcessorEvents.StageStarted e: return preStage(e, e.StageId, null, (p, s, j) =>
                {
                    s.Status = PreProcessorStageStatus.Running;
                    // The first start time is kept across retries, and each start adds a job row
                    // with the event's JobId; a stage started twice has two jobs.
                    s.Started = s.Started ?? e.Timestamp;
                    s.Finished = null;
                    s.Jobs.Add(new PreProcessorJobDto { Id = e.JobId, Status = JobStatus.Running, Started = e.Timestamp });
                    p.Status = PreProcessorStatus.Running;
                    p.Started = p.Started ?? e.Timestamp;
                }, ct);
                // A successful stage may have changed the file, so the item's file is also marked
                // stale.
                case PreProcessorEvents.Succeeded e: return preStage(e, e.StageId, e.JobId, async (p, s, j) =>
                {
                    endStage(p, s, j, PreProcessorStageStatus.Completed, JobStatus.Succeeded, e.Timestamp);
                    await stale(p.Item, ct);
                }, ct);
                case PreProcessorEvents.Skipped e: return preStage(e, e.StageId, e.JobId, (p, s, j) =>
                {
                    endStage(p, s, j, PreProcessorStageStatus.Skipped, JobStatus.Skipped, e.Timestamp);
                    if (p.Item.Status == ItemStatus.FailedToIndex)
                        p.Item.Status = ItemStatus.Created;
                }, ct);
                // The run is set to Failed after endStage, and the item is set to FailedToIndex.
                case PreProcessorEvents.Failed e: return preStage(e, e.StageId, e.JobId, (p, s, j) =>
                {
                    endStage(p, s, j, PreProcessorStageStatus.Failed, JobStatus.Failed, e.Timestamp);
                    p.Status = PreProcessorStatus.Failed;
                    p.Item.Status = ItemStatus.FailedToIndex;
                }, ct);
                case PreProcessorEvents.Cancelled e: return preStage(e, e.StageId, e.JobId, (p, s, j) =>
                {
                    endStage(p, s, j, PreProcessorStageStatus.Cancelled, JobStatus.Cancelled, e.Timestamp);
                    p.Status = PreProcessorStatus.Cancelled;
                }, ct);

                case ProcessorEvents.Created e: return processorCreated(e, ct);
                // A null stage id means the event concerns the whole processor, not one stage.
                case ProcessorEvents.Started e: return processor(e, null, (p, s) =>
                {
                    p.Status = ProcessorStatus.Processing;
                    p.Started = e.Timestamp;
                }, ct);
                case ProcessorEvents.StageStarted e: return processor(e, e.StageId, (p, s) =>
                {
                    s.Status = StageStatus.Running;
                    s.Started = e.Timestamp;
                }, ct);
                case ProcessorEvents.StageCompleted e: return processor(e, e.StageId, (p, s) =>
                {
                    s.Status = StageStatus.Succeeded;
                    s.Finished = e.Timestamp;
                }, ct);
                case ProcessorEvents.StageFailed e: return processor(e, e.StageId, (p, s) =>
                {
                    s.Status = StageStatus.Failed;
                    s.Finished = e.Timestamp;
                }, ct);
                case ProcessorEvents.Completed e: return processor(e, null, (p, s) =>
                {
                    p.Status = ProcessorStatus.Completed;
                    p.Finished = e.Timestamp;
                }, ct);
                case ProcessorEvents.Failed e: return processor(e, null, (p, s) =>
                {
                    p.Status = ProcessorStatus.Failed;
                    p.Finished = e.Timestamp;
                }, ct);
            }

            // Events with no case above fall through to here and leave the read model unchanged.
            return Task.CompletedTask;
        }

        private async Task opened(QueueEvents.Opened e, CancellationToken ct)
        {
            // A repeated Opened event for a known queue is passed over.
            if (await _context.Queues.FindAsync(new object[] { e.AggregateId }, ct) != null)
                return;

            _context.Queues.Add(new QueueDto
            {
                Id = e.AggregateId,
                TypeId = e.QueueType,
                Name = e.Name,
                Status = QueueStatus.Open,
                Created = e.Timestamp
            });
        }

        private async Task queue(IDomainEvent e, Action<QueueDto> change, CancellationToken ct)
        {
            var queue = await _context.Queues.FindAsync(new object[] { e.AggregateId }, ct);
            if (queue != null)
                change(queue);
        }

        private async Task created(ItemEvents.Created e, CancellationToken ct)
        {
            if (await _context.Items.FindAsync(new object[] { e.AggregateId }, ct) != null)
                return;

            // An existing file row is reused, so two items created on the same file share one row;
            // a new row starts stale.
            var file = await _context.Set<FileDto>().FindAsync(new object[] { e.FileId }, ct);
            if (file == null)
            {
                file = new FileDto { Id = e.FileId, Stale = true };
                _context.Set<FileDto>().Add(file);
            }

            // Queue is null when the event's queue is not in the read model.
            _context.Items.Add(new ItemDto
            {
                Id = e.AggregateId,
                Status = ItemStatus.Created,
                Added = e.Timestamp,
                User = e.User,
                File = file,
                Queue = await _context.Queues.FindAsync(new object[] { e.QueueId }, ct)
            });
        }

        private async Task item(IDomainEvent e, Func<ItemDto, Task> change, CancellationToken ct)
        {
            // File and Claimed are loaded up front for the change delegates.
            var item = await _context.Items.Include(i => i.File).Include(i => i.Claimed).FirstOrDefaultAsync(i => i.Id == e.AggregateId, ct);
            if (item != null)
                await change(item);
        }

        private static Task status(ItemDto item, ItemStatus status)
        {
            item.Status = status;
            return Task.CompletedTask;
        }

        private async Task finish(ItemDto item, ItemStatus status, CancellationToken ct)
        {
            item.Status = status;
            await release(item, ct);
        }

        private async Task release(ItemDto item, CancellationToken ct)
        {
            // The load lets a claim row that is not yet in memory be found and removed.
            await _context.Entry(item).Reference(i => i.Claimed).LoadAsync(ct);
            if (item.Claimed != null)
            {
                _context.Remove(item.Claimed);
                item.Claimed = null;
            }
        }

        private async Task stale(ItemDto item, CancellationToken ct)
        {
            await _context.Entry(item).Reference(i => i.File).LoadAsync(ct);
            if (item.File != null)
                item.File.Stale = true;
        }

        private async Task preProcessorCreated(PreProcessorEvents.Created e, CancellationToken ct)
        {
            if (await _context.PreProcessors.FindAsync(new object[] { e.AggregateId }, ct) != null)
                return;

            // A pre-processor whose item is unknown is not added at all.
            var item = await _context.Items.FindAsync(new object[] { e.ItemId }, ct);
            if (item == null)
                return;

            var preProcessor = new PreProcessorDto
            {
                Id = e.AggregateId,
                Item = item,
                Status = PreProcessorStatus.Created,
                Parent = e.ParentJobId == null ? null : await _context.Set<PreProcessorJobDto>().FindAsync(new object[] { e.ParentJobId.Value }, ct)
            };

            // Stage rows are numbered in event order; stages A, B and C get Order 0, 1 and 2.
            // Their row ids are new Guids because the event carries only stage ids.
            var order = 0;
            foreach (var stage in e.Stages ?? new Guid[0])
            {
                preProcessor.Stages.Add(new PreProcessorStageDto { Id = Guid.NewGuid(), StageId = stage, Order = order++, Status = PreProcessorStageStatus.Pending });
            }

            // With no stages there is nothing to run, so the pre-processor is Complete at once,
            // with Started and Finished both set to the event's time.
            if (!preProcessor.Stages.Any())
            {
                preProcessor.Status = PreProcessorStatus.Complete;
                preProcessor.Started = e.Timestamp;
                preProcessor.Finished = e.Timestamp;
            }

            _context.PreProcessors.Add(preProcessor);
        }

        /// <summary>
        /// Wraps a synchronous change so it can use the loader below.
        /// </summary>
        private async Task preStage(IDomainEvent e, Guid stageId, Guid? jobId, Action<PreProcessorDto, PreProcessorStageDto, PreProcessorJobDto> change, CancellationToken ct)
        {
            await preStage(e, stageId, jobId, (p, s, j) =>
            {
                change(p, s, j);
                return Task.CompletedTask;
            }, ct);
        }

        private async Task preStage(IDomainEvent e, Guid stageId, Guid? jobId, Func<PreProcessorDto, PreProcessorStageDto, PreProcessorJobDto, Task> change, CancellationToken ct)
        {
            // Stages are loaded with their jobs, so a stage event can find the job row that
            // StageStarted added.
            var preProcessor = await _context.PreProcessors
                .Include(p => p.Item)
                .Include(p => p.Stages).ThenInclude(s => s.Jobs)
                .FirstOrDefaultAsync(p => p.Id == e.AggregateId, ct);
            var stage = preProcessor?.Stages.FirstOrDefault(s => s.StageId == stageId);
            if (stage == null)
                return;

            // Job is null when the event has no job id or no job row has that id, and endStage
            // then changes only the stage.
            var job = jobId == null ? null : stage.Jobs.FirstOrDefault(j => j.Id == jobId);
            await change(preProcessor, stage, job);
        }

        private static void endStage(PreProcessorDto preProcessor, PreProcessorStageDto stage, PreProcessorJobDto job, PreProcessorStageStatus stageStatus, JobStatus jobStatus, DateTimeOffset timestamp)
        {
            stage.Status = stageStatus;
            stage.Finished = timestamp;
            if (job != null)
            {
                job.Status = jobStatus;
                job.Finished = timestamp;
            }

            // The run is complete only when every stage is Completed or Skipped. Example: stages
            // Completed, Skipped and Pending leave it unchanged, and once the third completes it
            // becomes Complete with that stage's finish time.
            if (preProcessor.Stages.All(s => s.Status == PreProcessorStageStatus.Completed || s.Status == PreProcessorStageStatus.Skipped))
            {
                preProcessor.Status = PreProcessorStatus.Complete;
                preProcessor.Finished = timestamp;
            }
        }

        private async Task processorCreated(ProcessorEvents.Created e, CancellationToken ct)
        {
            if (await _context.Processors.FindAsync(new object[] { e.AggregateId }, ct) != null)
                return;

            // Unlike pre-processors, a processor is added even when its item is unknown; Item is
            // then null.
            var processor = new ProcessorDto
            {
                Id = e.AggregateId,
                Item = await _context.Items.FindAsync(new object[] { e.ItemId }, ct),
                ActionId = e.ActionId,
                User = e.Payload?.User,
                Status = ProcessorStatus.Queued
            };

            // Stages get Order 0, 1, 2 and so on in event order, and new row ids.
            var order = 0;
            foreach (var stage in e.Stages ?? new Guid[0])
            {
                processor.Stages.Add(new ProcessorStageDto { Id = Guid.NewGuid(), StageId = stage, Order = order++, Status = StageStatus.Pending });
            }

            _context.Processors.Add(processor);
        }

        private async Task processor(IDomainEvent e, Guid? stageId, Action<ProcessorDto, ProcessorStageDto> change, CancellationToken ct)
        {
            var processor = await _context.Processors.Include(p => p.Stages).FirstOrDefaultAsync(p => p.Id == e.AggregateId, ct);
            if (processor == null)
                return;

            var stage = stageId == null ? null : processor.Stages.FirstOrDefault(s => s.StageId == stageId);
            // A stage event whose stage id matches no stage row is passed over.
            if (stageId != null && stage == null)
                return;

            change(processor, stage);
        }
    }
}
