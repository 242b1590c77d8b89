/*
 * Turns item events from the bus into entries in the item's file history. Each consumer picks a
 * history type and the user, if any. The shared write method loads the item from the event store
 * to find its file, fills a metadata collection through an optional callback and appends one entry
 * stamped with the event's time. For routing, pageOf resolves each queue to the first indexing
 * page whose queue types include that queue's type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MassTransit;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Item;
using PriraTor.WebApps.Indexing.Domain.Item.Events;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using Serilog;

namespace PriraTor.WebApps.Indexing.History
{
    /// <summary>
    /// Writes what happens to an indexing item into the history of its file: created, claimed, released,
    /// routed (with the source and target queues and their pages), completed, merged and split.
    /// </summary>
    public class FileHistoryWriterListener :
        IConsumer<Created>,
        IConsumer<Claimed>,
        IConsumer<ClaimReleased>,
        IConsumer<Moved>,
        IConsumer<Completed>,
        IConsumer<ItemsMerged>,
        IConsumer<Split>
    {
        private readonly ILogger _logger = Log.ForContext<FileHistoryWriterListener>();
        private readonly IRepository<IDomainEvent> _repository;
        private readonly IFileStorageRepository _files;
        private readonly IPageManagementService _pageManagement;

        public FileHistoryWriterListener(IRepository<IDomainEvent> repository, IFileStorageRepository files, IPageManagementService pageManagement)
        {
            _repository = repository;
            _files = files;
            _pageManagement = pageManagement;
        }

        /// <summary>
        /// ItemCreated, claimed and released entries carry the user from the event; Completed and
        /// ItemsMerged are written with no user.
        /// </summary>
        public Task Consume(ConsumeContext<Created> context) => write(context.Message, "ItemCreated", context.Message.User);

        public Task Consume(ConsumeContext<Claimed> context) => write(context.Message, "ItemClaimed", context.Message.User);

        public Task Consume(ConsumeContext<ClaimReleased> context) => write(context.Message, "ItemClaimReleased", context.Message.User);

        public Task Consume(ConsumeContext<Completed> context) => write(context.Message, "ItemCompleted", null);

        /// <summary>
        /// Each merged source item becomes one "source" entry inside a "sources" collection.
        /// </summary>
        public Task Consume(ConsumeContext<ItemsMerged> context) =>
            write(context.Message, "ItemsMerged", null, metadata => metadata.Add(new CollectionMetadataItem("sources", context.Message.Sources.Select(id => (IMetaDataItem)new SingleMetadataItem("source", id.ToString())))));

        public Task Consume(ConsumeContext<Split> context) =>
            write(context.Message, "ItemSplit", context.Message.User, metadata => metadata.Add(new CollectionMetadataItem("items", context.Message.Items.Select(id => (IMetaDataItem)new SingleMetadataItem("item", id.ToString())))));

        /// <summary>
        /// Records both queue ids and the page of each. Each pageOf call loads the queue and lists
        /// the pages again.
        /// </summary>
        public Task Consume(ConsumeContext<Moved> context)
        {
            var moved = context.Message;
            return write(moved, "ItemRouted", moved.User, metadata =>
            {
                metadata.Add(new SingleMetadataItem("sourceId", moved.SourceQueueId.ToString()));
                metadata.Add(new SingleMetadataItem("targetId", moved.TargetQueueId.ToString()));
                metadata.Add(new SingleMetadataItem("sourcePageId", pageOf(moved.SourceQueueId)));
                metadata.Add(new SingleMetadataItem("targetPageId", pageOf(moved.TargetQueueId)));
            });
        }

        private async Task write(IDomainEvent @event, string type, string user, Action<IMetadataCollection> describe = null)
        {
            // The item aggregate is rebuilt from the event store by the event's AggregateId, which
            // must be the item's id.
            var item = _repository.Get<Item>(@event.AggregateId);
            var file = item == null ? null : _files.Get(item.FileId);
            // Covers both a missing item and a missing file; the event is then only logged and the
            // message is not failed.
            if (file == null)
            {
                _logger.Warning("No file for item {itemId}; {type} is not written to history", @event.AggregateId, type);
                return;
            }

            var metadata = new MetadataCollection();
            describe?.Invoke(metadata);
            // The entry is stamped with the event's own timestamp, not the time it was consumed.
            file.AddHistory(new[] { new HistoryEntry(type, user, NodaTime.Instant.FromDateTimeOffset(@event.Timestamp), metadata) });
            // Each event commits its own history entry.
            await _files.Commit();
        }

        private string pageOf(Guid queueId)
        {
            var queue = _repository.Get<Domain.Queue.Queue>(queueId);
            // With a missing queue, queue?.QueueType is null and matches no type, so the page id
            // is null; the same happens when no indexing page has the queue's type.
            return _pageManagement.GetPages().OfType<IIndexingPage>()
                .FirstOrDefault(page => page.QueueTypes.Any(type => type.Id == queue?.QueueType))?.Id;
        }
    }
}
