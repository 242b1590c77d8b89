/*
 * Turns a file from received mail into an indexing item. It resolves the target queue, stores the
 * file with empty metadata, creates the item as the "smtp" user and then creates its
 * pre-processor. The queue is taken from the action's queue id if that queue exists, otherwise by
 * queue type and name, and otherwise from the page's default queue.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Commands.Item;
using PriraTor.WebApps.Indexing.Domain.Commands.PreProcessor;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Metadata.Values;
using PriraTor.WebApps.SMTP.Rules.Actions;

namespace PriraTor.WebApps.Indexing.Services
{
    /// <summary>
    /// Indexes files of received mail: into the queue the indexing action names, else the queue of
    /// its queue type with its queue name (or "default"), else its page's default queue.
    /// </summary>
    public class MessageIndexer : IMessageIndexer
    {
        /// <summary>
        /// User recorded as the creator of every item made from mail.
        /// </summary>
        private const string User = "smtp";

        private readonly IFilesystemFacade _files;
        private readonly IQueueService _queues;
        private readonly IndexingReadContext _read;
        private readonly IMediator _mediator;

        public MessageIndexer(IFilesystemFacade files, IQueueService queues, IndexingReadContext read, IMediator mediator)
        {
            _files = files;
            _queues = queues;
            _read = read;
            _mediator = mediator;
        }

        public async Task Index(IndexingActionDefinition target, string fileName, Stream content, CancellationToken cancellationToken)
        {
            // The queue is resolved first, so when none is found the exception is thrown before
            // any file is stored.
            var queueId = await queue(target, cancellationToken) ?? throw new InvalidOperationException($"Indexing action names no queue (page {target.PageId}, queue type {target.QueueTypeId}, queue {target.QueueId})");
            var fileId = await _files.Create(content, fileName, new MetadataCollection());
            var itemId = await _mediator.Send(new CreateItemCommand(User, queueId, (Guid)fileId), cancellationToken);
            // The pre-processor needs the new item's id, so it can only be created after the item.
            await _mediator.Send(new CreatePreProcessorCommand(itemId), cancellationToken);
        }

        private async Task<Guid?> queue(IndexingActionDefinition target, CancellationToken ct)
        {
            // Only a queue id that parses and exists in the read model is taken. Its status is not
            // checked here, unlike the lookup by name below.
            if (Guid.TryParse(target.QueueId, out var queueId) && await _read.Queues.AnyAsync(q => q.Id == queueId, ct))
                return queueId;

            if (Guid.TryParse(target.QueueTypeId, out var typeId))
            {
                // A blank or whitespace queue name falls back to QueueService.DefaultQueueName.
                var name = string.IsNullOrWhiteSpace(target.QueueName) ? QueueService.DefaultQueueName : target.QueueName;
                // Finds the first queue of that type with that name that is not Closed. Suspended
                // queues still match.
                var named = await _read.Queues.Where(q => q.TypeId == typeId && q.Name == name && q.Status != QueueStatus.Closed)
                    .Select(q => (Guid?)q.Id).FirstOrDefaultAsync(ct);
                // Once a queue type id parses, the page is never consulted, even if this fallback
                // also yields null.
                return named ?? await _queues.GetQueueForType(typeId, ct);
            }

            // With no queue id, no type id and no page, the result is null, and Index then throws.
            return string.IsNullOrWhiteSpace(target.PageId) ? null : await _queues.GetDefaultQueueForPage(target.PageId, ct);
        }
    }
}
