/*
 * Defines the read requests of the indexing read model and one internal handler class that answers
 * all four from an IndexingReadContext. Each handler builds a no-tracking EF Core query, narrows
 * it by whichever request filters are non-null, and maps the rows into private classes that
 * callers see only through the public interfaces. Queue summaries take a second query over
 * unfinished items, and only when counts or dates are asked for. Processor pages are counted
 * before paging, so Total covers every match and not only the returned page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Indexing.Domain.Processor;
using PriraTor.WebApps.Indexing.ReadModel;

namespace PriraTor.WebApps.Indexing.Queries
{
    public interface IQueueReference
    {
        Guid Id { get; }
    }

    /// <summary>
    /// An item as the read model knows it.
    /// </summary>
    public interface IItem
    {
        Guid Id { get; }

        Guid FileId { get; }

        /// <summary>
        /// The cached name of the item's file.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Built from the item's queue id; the handlers' Item class makes a new reference on each
        /// read.
        /// </summary>
        IQueueReference Queue { get; }
    }

    public interface IQueueSummary
    {
        Guid Id { get; }
        Guid TypeId { get; }
        string Name { get; }
        QueueStatus Status { get; }
        /// <summary>
        /// Items in the queue that are not finished; 0 unless counts were asked for.
        /// </summary>
        int Count { get; }
        /// <summary>
        /// When the oldest and the newest unfinished item were added; null unless dates were asked
        /// for, or when the queue holds none.
        /// </summary>
        DateTimeOffset? Oldest { get; }
        DateTimeOffset? Newest { get; }
    }

    /// <summary>
    /// One item by id; null when the read model does not hold it.
    /// </summary>
    public class ItemQuery : IRequest<IItem>
    {
        public ItemQuery(Guid itemId)
        {
            ItemId = itemId;
        }

        public Guid ItemId { get; }
    }

    /// <summary>
    /// Queues, narrowed by id, queue type and status where those are given.
    /// </summary>
    public class QueuesQuery : IRequest<QueuesQueryResult>
    {
        public Guid[] Ids { get; set; }
        public Guid[] Types { get; set; }
        public QueueStatus[] Status { get; set; }
        public bool CalculateCounts { get; set; }
        public bool CalculateDates { get; set; }
    }

    public class QueuesQueryResult
    {
        public IQueueSummary[] Queues { get; set; }
    }

    /// <summary>
    /// A page of a queue's processor runs, newest first, narrowed by status and start time.
    /// </summary>
    public class ProcessorsQuery : IRequest<ProcessorsQuery.Result>
    {
        public Guid QueueId { get; set; }
        public int Limit { get; set; }
        public int Offset { get; set; }
        public ProcessorStatus[] Status { get; set; }
        public DateTimeOffset? Before { get; set; }
        public DateTimeOffset? After { get; set; }
        /// <summary>
        /// Also answers the items the processors ran on.
        /// </summary>
        public bool IncludeItems { get; set; }

        public class Result
        {
            public long Total { get; set; }
            public long Limit { get; set; }
            public long Offset { get; set; }
            public Processor[] Processors { get; set; }
            public IItem[] Items { get; set; }
        }

        public class Processor
        {
            public Guid Id { get; set; }
            public Guid ItemId { get; set; }
            public ProcessorStatus Status { get; set; }
            public DateTimeOffset? Started { get; set; }
            public DateTimeOffset? Finished { get; set; }
            public Stage[] Stages { get; set; }
        }

        public class Stage
        {
            public Guid Id { get; set; }
            public Guid StageId { get; set; }
            public StageStatus Status { get; set; }
            public DateTimeOffset? Started { get; set; }
            public DateTimeOffset? Finished { get; set; }
        }
    }

    /// <summary>
    /// The claims currently held on items.
    /// </summary>
    public class ClaimsQuery : IRequest<ClaimsQuery.Claim[]>
    {
        public class Claim
        {
            public Guid ItemId { get; set; }
            public string UserId { get; set; }
            public DateTimeOffset Timestamp { get; set; }
        }
    }

    internal class QueryHandlers :
        IRequestHandler<ItemQuery, IItem>,
        IRequestHandler<QueuesQuery, QueuesQueryResult>,
        IRequestHandler<ProcessorsQuery, ProcessorsQuery.Result>,
        IRequestHandler<ClaimsQuery, ClaimsQuery.Claim[]>
    {
        /// <summary>
        /// Items in any of these statuses are left out of queue counts and dates; every other
        /// status counts as unfinished.
        /// </summary>
        private static readonly ItemStatus[] Finished = { ItemStatus.Completed, ItemStatus.Deleted, ItemStatus.Merged };

        private readonly IndexingReadContext _read;

        public QueryHandlers(IndexingReadContext read)
        {
            _read = read;
        }

        public async Task<IItem> Handle(ItemQuery request, CancellationToken cancellationToken)
        {
            // The projection is translated into the query, so the file and queue columns come from
            // joins with no Include; FirstOrDefaultAsync yields null when no row has the id.
            return await _read.Items.AsNoTracking()
                .Where(i => i.Id == request.ItemId)
                .Select(i => new Item { Id = i.Id, FileId = i.File.Id, Name = i.File.Name, QueueId = i.Queue.Id })
                .FirstOrDefaultAsync(cancellationToken);
        }

        public async Task<QueuesQueryResult> Handle(QueuesQuery request, CancellationToken cancellationToken)
        {
            IQueryable<QueueDto> queues = _read.Queues.AsNoTracking();
            // A null array leaves the query unfiltered, while an empty array matches no queue at
            // all, because Contains on an empty array is always false.
            if (request.Ids != null)
                queues = queues.Where(q => request.Ids.Contains(q.Id));
            if (request.Types != null)
                queues = queues.Where(q => request.Types.Contains(q.TypeId));
            if (request.Status != null)
                queues = queues.Where(q => request.Status.Contains(q.Status));

            // Summaries are read first with Count 0 and null dates; the block below fills these in
            // only for queues that have unfinished items.
            var summaries = await queues.Select(q => new QueueSummary { Id = q.Id, TypeId = q.TypeId, Name = q.Name, Status = q.Status }).ToListAsync(cancellationToken);

            if (request.CalculateCounts || request.CalculateDates)
            {
                // Only the ids of queues that passed the filters, so items of other queues are
                // never read.
                var ids = summaries.Select(s => s.Id).ToList();
                // One row per unfinished item, holding only its queue id and Added time; grouping
                // and the min and max are done in memory.
                var items = await _read.Items.AsNoTracking()
                    .Where(i => ids.Contains(i.Queue.Id) && !Finished.Contains(i.Status))
                    .Select(i => new { QueueId = i.Queue.Id, i.Added })
                    .ToListAsync(cancellationToken);
                var byQueue = items.GroupBy(i => i.QueueId).ToDictionary(g => g.Key, g => g.Select(i => i.Added).ToList());

                // Queues missing from byQueue hold no unfinished items and keep Count 0 and null
                // dates. Example: a queue with unfinished items added at 09:00 and 11:00 and a
                // Completed item added at 08:00 gets Count 2, Oldest 09:00 and Newest 11:00.
                foreach (var summary in summaries.Where(s => byQueue.ContainsKey(s.Id)))
                {
                    var added = byQueue[summary.Id];
                    if (request.CalculateCounts)
                        summary.Count = added.Count;
                    if (request.CalculateDates)
                    {
                        // Each group holds at least one item, so Min and Max always have a value
                        // to return here.
                        summary.Oldest = added.Min();
                        summary.Newest = added.Max();
                    }
                }
            }

            return new QueuesQueryResult { Queues = summaries.ToArray<IQueueSummary>() };
        }

        public async Task<ProcessorsQuery.Result> Handle(ProcessorsQuery request, CancellationToken cancellationToken)
        {
            // Processors belong to a queue through their item, so this filter joins to the item's
            // queue.
            var processors = _read.Processors.AsNoTracking().Where(p => p.Item.Queue.Id == request.QueueId);
            if (request.Status != null)
                processors = processors.Where(p => request.Status.Contains(p.Status));
            // After and Before are exclusive bounds on Started; a processor with no Started time
            // fails either comparison, so it drops out whenever a bound is given.
            if (request.After != null)
                processors = processors.Where(p => p.Started > request.After);
            if (request.Before != null)
                processors = processors.Where(p => p.Started < request.Before);

            // Counted on the filtered query before Skip and Take. Example: 53 matches with Offset
            // 50 and Limit 20 give Total 53 and three processors.
            var total = await processors.LongCountAsync(cancellationToken);
            // The Includes load stages and the item with its file and queue in this query, so the
            // mapping below reads them from memory; Limit 0 returns an empty page.
            var page = await processors
                .Include(p => p.Stages)
                .Include(p => p.Item).ThenInclude(i => i.File)
                .Include(p => p.Item).ThenInclude(i => i.Queue)
                .OrderByDescending(p => p.Started)
                .Skip(request.Offset)
                .Take(request.Limit)
                .ToListAsync(cancellationToken);

            // Stages are sorted by Order to come out in run order. A processor without an item
            // gets ItemId Guid.Empty. Items are de-duplicated by id, so an item run several times
            // on this page appears once, and Items is null when IncludeItems is false.
            return new ProcessorsQuery.Result
            {
                Total = total,
                Limit = request.Limit,
                Offset = request.Offset,
                Processors = page.Select(p => new ProcessorsQuery.Processor
                {
                    Id = p.Id,
                    ItemId = p.Item?.Id ?? Guid.Empty,
                    Status = p.Status,
                    Started = p.Started,
                    Finished = p.Finished,
                    Stages = p.Stages.OrderBy(s => s.Order).Select(s => new ProcessorsQuery.Stage
                    {
                        Id = s.Id,
                        StageId = s.StageId,
                        Status = s.Status,
                        Started = s.Started,
                        Finished = s.Finished
                    }).ToArray()
                }).ToArray(),
                Items = request.IncludeItems
                    ? page.Where(p => p.Item != null).Select(p => p.Item).GroupBy(i => i.Id).Select(g => g.First())
                        .Select(i => (IItem)new Item { Id = i.Id, FileId = i.File?.Id ?? Guid.Empty, Name = i.File?.Name, QueueId = i.Queue?.Id ?? Guid.Empty })
                        .ToArray()
                    : null
            };
        }

        /// <summary>
        /// One claim per item that holds one; the Claimed row exists only while the item is
        /// claimed.
        /// </summary>
        public async Task<ClaimsQuery.Claim[]> Handle(ClaimsQuery request, CancellationToken cancellationToken)
        {
            return await _read.Items.AsNoTracking()
                .Where(i => i.Claimed != null)
                .Select(i => new ClaimsQuery.Claim { ItemId = i.Id, UserId = i.Claimed.UserId, Timestamp = i.Claimed.Timestamp })
                .ToArrayAsync(cancellationToken);
        }

        private class Item : IItem
        {
            public Guid Id { get; set; }
            public Guid FileId { get; set; }
            public string Name { get; set; }
            public Guid QueueId { get; set; }
            /// <summary>
            /// A new reference is made on every read, from the QueueId copied out of the row.
            /// </summary>
            public IQueueReference Queue => new QueueReference { Id = QueueId };
        }

        private class QueueReference : IQueueReference
        {
            public Guid Id { get; set; }
        }

        private class QueueSummary : IQueueSummary
        {
            public Guid Id { get; set; }
            public Guid TypeId { get; set; }
            public string Name { get; set; }
            public QueueStatus Status { get; set; }
            public int Count { get; set; }
            public DateTimeOffset? Oldest { get; set; }
            public DateTimeOffset? Newest { get; set; }
        }
    }
}
