/*
 * Serves queue and item nodes from the indexing read model. When the observee names a queue, the
 * root holds that queue's waiting items; otherwise the root holds queues as folders of items.
 * Every lookup by id goes back through queuesOf and itemsOf. So an item no longer waiting, a
 * closed or deleted-type queue, or a queue or item outside the observee gives
 * KeyNotFoundException, except where GetParents skips the lookup. Item content is read from file
 * storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.ReadModel;

namespace PriraTor.WebApps.Monitoring.Query.Indexing
{
    /// <summary>
    /// Browses the items waiting in indexing queues. An observee naming a queue shows that queue's
    /// items; otherwise it shows the open queues of its queue type, or of all the page's queue
    /// types, each holding its items. Waiting items are those being pre-processed, in the queue or
    /// being processed. Node ids are "queue:" or "item:" followed by the id.
    /// </summary>
    public class IndexingQueryService : ObserveeQueryService<IndexingObservee>
    {
        /// <summary>
        /// Ids are a prefix plus the Guid in "N" format, 32 hex digits without hyphens.
        /// </summary>
        private const string QueuePrefix = "queue:";
        private const string ItemPrefix = "item:";

        /// <summary>
        /// Items in any other status are left out of every count, listing and lookup.
        /// </summary>
        private static readonly ItemStatus[] Waiting = {ItemStatus.Created, ItemStatus.Active, ItemStatus.Processing};

        private readonly IndexingReadContext _read;
        private readonly IFileStorageRepository _files;
        private readonly IPageManagementService _pageManagement;

        public IndexingQueryService(IndexingReadContext read, IFileStorageRepository files, IPageManagementService pageManagement)
        {
            _read = read;
            _files = files;
            _pageManagement = pageManagement;
        }

        protected override async Task<INodeSummary> GetNode(IndexingObservee observee, string nodeId, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                // With a named queue, the root stands for that queue: Items counts its waiting
                // items, and Modified is the latest Added among them.
                if (observee.QueueId.HasValue)
                {
                    var items = await itemsOf(new[] {observee.QueueId.Value}, cancellationToken);
                    return new Node {Id = string.Empty, Name = observee.Name, Items = items.Count, Modified = latest(items)};
                }

                // Here the root has no Modified, and Items counts queues, not items.
                var queues = await queuesOf(observee, cancellationToken);
                return new Node {Id = string.Empty, Name = observee.Name, Items = queues.Count};
            }

            if (nodeId.StartsWith(QueuePrefix))
            {
                var queue = await getQueue(observee, nodeId, cancellationToken);
                var items = await itemsOf(new[] {queue.Id}, cancellationToken);
                return new Node {Id = nodeId, Name = queue.Name, Items = items.Count, Modified = latest(items)};
            }

            // Any id without the queue prefix is handled as an item; parse throws if the item
            // prefix or Guid is missing.
            var item = await getItem(observee, nodeId, cancellationToken);
            return new Node {Id = nodeId, Name = nameOf(item), Modified = item.Added};
        }

        protected override async Task<IEnumerable<INodeChild>> GetNodeChildren(IndexingObservee observee, string nodeId, CancellationToken cancellationToken)
        {
            // Only the root of an observee without a named queue lists queues.
            if (string.IsNullOrEmpty(nodeId) && !observee.QueueId.HasValue)
            {
                var queues = await queuesOf(observee, cancellationToken);
                // One query fetches the waiting items of all shown queues, which are then split
                // per queue in memory. A queue with no items gets Children 0 and Modified null.
                var items = await itemsOf(queues.Select(q => q.Id).ToArray(), cancellationToken);
                return queues.OrderBy(q => q.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(queue =>
                    {
                        var held = items.Where(i => i.Queue.Id == queue.Id).ToList();
                        return new NodeChild
                        {
                            Id = QueuePrefix + queue.Id.ToString("N"),
                            Name = queue.Name,
                            Type = NodeChild.DirectoryType,
                            Modified = latest(held),
                            Children = held.Count
                        };
                    })
                    .ToList();
            }

            Guid queueId;
            if (string.IsNullOrEmpty(nodeId))
            {
                // QueueId has a value here, because the first branch returned for the root
                // otherwise.
                queueId = observee.QueueId.Value;
            }
            else if (nodeId.StartsWith(QueuePrefix))
            {
                queueId = (await getQueue(observee, nodeId, cancellationToken)).Id;
            }
            else
            {
                // An item has no children, but it is still looked up, so an unknown item id throws
                // instead of giving an empty list.
                await getItem(observee, nodeId, cancellationToken);
                return Enumerable.Empty<INodeChild>();
            }

            // Items are listed oldest first by Added.
            return (await itemsOf(new[] {queueId}, cancellationToken))
                .OrderBy(item => item.Added)
                .Select(item => new NodeChild
                {
                    Id = ItemPrefix + item.Id.ToString("N"),
                    Name = nameOf(item),
                    Type = NodeChild.FileType,
                    Modified = item.Added
                })
                .ToList();
        }

        protected override async Task<IEnumerable<INodeChild>> GetParents(IndexingObservee observee, string nodeId, CancellationToken cancellationToken)
        {
            var parents = new List<INodeChild>();
            if (string.IsNullOrEmpty(nodeId))
            {
                return parents;
            }

            // Every other node has the root as its first parent, with no Modified or Children.
            parents.Add(new NodeChild {Id = string.Empty, Name = observee.Name, Type = NodeChild.DirectoryType});

            // The item's queue is added only when queues form their own level. With a named queue,
            // the root alone is the parent and the item is not looked up.
            if (nodeId.StartsWith(ItemPrefix) && !observee.QueueId.HasValue)
            {
                var item = await getItem(observee, nodeId, cancellationToken);
                parents.Add(new NodeChild {Id = QueuePrefix + item.Queue.Id.ToString("N"), Name = item.Queue.Name, Type = NodeChild.DirectoryType});
            }
            else if (nodeId.StartsWith(QueuePrefix))
            {
                // A queue's only parent is the root, but the queue is looked up so an unknown
                // queue id throws.
                await getQueue(observee, nodeId, cancellationToken);
            }

            return parents;
        }

        protected override void ReadFileNodeData(IndexingObservee observee, string fileId, Stream target)
        {
            // The method is synchronous, so it blocks on the lookup. The item must still be
            // waiting in a queue the observee shows.
            var item = getItem(observee, fileId, CancellationToken.None).GetAwaiter().GetResult();
            // The storage stream is disposed after copying; the target stays open.
            using (var content = _files.Get(item.File.Id).Subject.Open())
            {
                content.CopyTo(target);
            }
        }

        /// <summary>
        /// The open queues the observee shows: its queue type's, or those of the page's queue
        /// types.
        /// </summary>
        private async Task<List<QueueDto>> queuesOf(IndexingObservee observee, CancellationToken cancellationToken)
        {
            // A named queue is returned without checking its status or type, and no page is read.
            if (observee.QueueId.HasValue)
            {
                return await _read.Queues.Where(q => q.Id == observee.QueueId.Value).ToListAsync(cancellationToken);
            }

            var page = _pageManagement.GetPage<IIndexingPage>(observee.PageId) ??
                       throw new InvalidOperationException($"Indexing page {observee.PageId} could not be found");

            // A named queue type takes precedence over the page's types, and deleted page types
            // are left out.
            var typeIds = observee.QueueTypeId.HasValue
                ? new[] {observee.QueueTypeId.Value}
                : page.QueueTypes.Where(type => !type.Deleted).Select(type => type.Id).ToArray();

            // Any queue status other than Closed counts as open.
            return await _read.Queues
                .Where(q => typeIds.Contains(q.TypeId) && q.Status != QueueStatus.Closed)
                .ToListAsync(cancellationToken);
        }

        private async Task<List<ItemDto>> itemsOf(Guid[] queueIds, CancellationToken cancellationToken)
        {
            // File and Queue are loaded with each item because nameOf, GetParents and
            // ReadFileNodeData read them.
            return await _read.Items
                .Include(item => item.File)
                .Include(item => item.Queue)
                .Where(item => queueIds.Contains(item.Queue.Id) && Waiting.Contains(item.Status))
                .ToListAsync(cancellationToken);
        }

        private async Task<QueueDto> getQueue(IndexingObservee observee, string nodeId, CancellationToken cancellationToken)
        {
            var id = parse(nodeId, QueuePrefix);
            // Searches only the observee's queues, so a queue of another type or page is not
            // found.
            return (await queuesOf(observee, cancellationToken)).FirstOrDefault(q => q.Id == id) ??
                   throw new KeyNotFoundException($"Queue node '{nodeId}' could not be found");
        }

        private async Task<ItemDto> getItem(IndexingObservee observee, string nodeId, CancellationToken cancellationToken)
        {
            var id = parse(nodeId, ItemPrefix);
            // Two queries per lookup: first the shown queues, then their waiting items.
            var queueIds = (await queuesOf(observee, cancellationToken)).Select(q => q.Id).ToArray();
            return (await itemsOf(queueIds, cancellationToken)).FirstOrDefault(item => item.Id == id) ??
                   throw new KeyNotFoundException($"Item node '{nodeId}' could not be found");
        }

        private static Guid parse(string nodeId, string prefix)
        {
            // A null id, a missing prefix, or text that is not a Guid all give the same
            // KeyNotFoundException as an unknown id.
            if (nodeId == null || !nodeId.StartsWith(prefix) || !Guid.TryParse(nodeId.Substring(prefix.Length), out var id))
            {
                throw new KeyNotFoundException($"Node '{nodeId}' could not be found");
            }

            return id;
        }

        private static string nameOf(ItemDto item)
        {
            // An item without a file name is named by its Guid in "D" format, with hyphens.
            return string.IsNullOrEmpty(item.File?.Name) ? item.Id.ToString("D") : item.File.Name;
        }

        private static DateTimeOffset? latest(IEnumerable<ItemDto> items)
        {
            // The cast to nullable makes Max return null for no items instead of throwing.
            return items.Select(item => (DateTimeOffset?) item.Added).Max();
        }
    }
}
