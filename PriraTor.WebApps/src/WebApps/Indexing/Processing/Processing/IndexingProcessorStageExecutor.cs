/*
 * Resolves the target queue id from the read model and the page configuration. It then sends two
 * MediatR commands in order: first the move into that queue, then the enqueue.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using PriraTor.WebApps.Indexing.Domain.Commands.Item;
using PriraTor.WebApps.Indexing.Domain.Processor;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.Services;

namespace PriraTor.WebApps.Indexing.Processing.Processing
{
    /// <summary>
    /// Moves the item into a queue of another indexing page and puts it to work there: the
    /// configured queue, else the queue of the configured type with the configured name, else that
    /// type's "default" queue.
    /// </summary>
    public class IndexingProcessorStageExecutor : IProcessorStageExecutor<IndexingProcessorStage>
    {
        private readonly IMediator _mediator;
        private readonly IndexingReadContext _read;
        private readonly IPageManagementService _pageManagement;

        public IndexingProcessorStageExecutor(IMediator mediator, IndexingReadContext read, IPageManagementService pageManagement)
        {
            _mediator = mediator;
            _read = read;
            _pageManagement = pageManagement;
        }

        public async Task<ProcessorStageResult> Execute(ProcessorStageContext context, CancellationToken ct)
        {
            var stage = context.Stage as IndexingProcessorStage ?? throw new InvalidOperationException("Stage configuration is not an indexing stage");
            // A null result from targetQueue, meaning no usable queue, becomes an exception.
            var queueId = await targetQueue(stage, ct) ?? throw new InvalidOperationException($"Stage {stage.Id} names no existing queue");

            // The move comes first so that the enqueue puts the item to work in its new queue. The
            // user is null when there is no payload.
            await _mediator.Send(new MoveItemCommand(context.ItemId, queueId, context.Payload?.User), ct);
            await _mediator.Send(new EnqueueItemCommand(context.ItemId), ct);
            return new ProcessorStageResult { Id = stage.Id, State = StageStatus.Succeeded };
        }

        public bool Rollback(ProcessorStageContext context) => true;

        /// <summary>
        /// Returns the queue id, or null when no step finds one.
        /// </summary>
        private async Task<Guid?> targetQueue(IndexingProcessorStage stage, CancellationToken ct)
        {
            // The configured id is used only if it parses and is present in the read model.
            // Otherwise the lookup falls through to the type and name.
            if (Guid.TryParse(stage.QueueId, out var queueId) && await _read.Queues.AnyAsync(q => q.Id == queueId, ct))
                return queueId;

            Guid typeId;
            // Without a configured type, the page's first queue type that is not deleted is used.
            // A missing page or no such type gives null.
            if (!Guid.TryParse(stage.QueueTypeId, out typeId))
            {
                var page = _pageManagement.GetPage<IIndexingPage>(stage.PageId);
                var type = page?.QueueTypes.FirstOrDefault(t => !t.Deleted);
                if (type == null)
                    return null;
                typeId = type.Id;
            }

            // A blank name means QueueService.DefaultQueueName.
            var name = string.IsNullOrWhiteSpace(stage.QueueName) ? QueueService.DefaultQueueName : stage.QueueName;
            // Closed queues are left out, and the cast to Guid? makes no match return null instead
            // of Guid.Empty.
            return await _read.Queues.Where(q => q.TypeId == typeId && q.Name == name && q.Status != QueueStatus.Closed).Select(q => (Guid?)q.Id).FirstOrDefaultAsync(ct);
        }
    }
}
