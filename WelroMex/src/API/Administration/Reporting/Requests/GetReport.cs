/*
 * Builds a report of file history events for indexing items, with optional date range, filter,
 * ordering and paging. The handler loads every read-model item that has a file, fetches those
 * files with only their history, and gets the indexing pages so each item's queue type can be
 * matched to a page. It turns each history entry into one row carrying the item, queue and page.
 * It then keeps the rows inside the date range and filter, orders them by a column chosen by name,
 * and pages them.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.API.Administration.Reporting.Models;
using MediatR;

namespace WelroMex.API.Administration.Reporting.Requests
{
    public static class GetReport
    {
        /// <summary>
        /// Dates the parser cannot read count as not given: the report then ends now and starts a
        /// month before its end. OrderBy names a column of the rows (Timestamp when it names none);
        /// Filter keeps the events of one page, queue or item.
        /// </summary>
        public class Request : IRequest<ReportSheet>
        {
            public string FromDate { get; set; }
            public string ToDate { get; set; }
            public int? Skip { get; set; }
            public int? Take { get; set; }
            public bool Ascending { get; set; }
            public string OrderBy { get; set; }
            public Guid? Filter { get; set; }
        }
        
        
        /// <summary>
        /// The rows are the events that the indexing items' files keep as their history, with the
        /// item's page and queue; Count is the number of events that match, before skip and take.
        /// </summary>
        public class Handler : IRequestHandler<Request, ReportSheet>
        {
            /// <summary>
            /// Read model of items and queues; queried without tracking because the handler only
            /// reads.
            /// </summary>
            private readonly IndexingReadContext _read;
            private readonly IFileStorageRepository _files;
            private readonly IPageManagementService _pageManagement;

            public Handler(IndexingReadContext read, IFileStorageRepository files, IPageManagementService pageManagement)
            {
                _read = read;
                _files = files;
                _pageManagement = pageManagement;
            }

            public async Task<ReportSheet> Handle(Request request, CancellationToken cancellationToken)
            {
                // An unparseable or null ToDate falls back to the current time.
                var to = DateTimeOffset.TryParse(request.ToDate, out var toDate) ? toDate : DateTimeOffset.Now;
                // The default start is one month before the end, whether or not the end was
                // parsed; a parseable FromDate is kept even when ToDate fell back to now.
                var from = DateTimeOffset.TryParse(request.FromDate, out var fromDate) ? fromDate : to.AddMonths(-1);
                // Every item with a file is loaded into memory; the date and filter checks run
                // later on the rows, not in the database.
                var items = await _read.Items.AsNoTracking().Include(i => i.File).Include(i => i.Queue).Where(i => i.File != null).ToListAsync(cancellationToken);
                // History is the only inclusion requested, since rows need nothing else; keying by
                // file id gives the lookup used in the join below.
                var files = (await _files.Get(items.Select(i => i.File.Id).ToArray(),
                    new FileDetailInclusions { History = true, Metadata = false, Artefacts = false, Attachments = false }, cancellationToken)).ToDictionary(f => f.Id);
                // Only indexing pages can own queue types, so other page kinds are dropped here.
                var pages = _pageManagement.GetPages().OfType<IIndexingPage>().ToList();

                // Items whose file was not returned are skipped. The page is the first whose queue
                // types include the item's queue type; with no match, PageId and PageName stay
                // null. Each history entry yields one row.
                var rows = (from item in items
                        where files.ContainsKey(item.File.Id)
                        let page = pages.FirstOrDefault(p => p.QueueTypes.Any(t => t.Id == item.Queue.TypeId))
                        from entry in files[item.File.Id].History
                        select new PageReportItem
                        {
                            Timestamp = entry.Timestamp.ToDateTimeOffset(),
                            EventType = "RIA",
                            EventValue = entry.Type,
                            PageId = page?.Id,
                            PageName = page?.Name,
                            QueueId = item.Queue.Id,
                            QueueName = item.Queue.Name,
                            ItemId = item.Id,
                            ItemName = item.File.Name,
                            User = entry.User
                        })
                    .Where(row => row.Timestamp >= from && row.Timestamp <= to)
                    .Where(row => request.Filter == null || row.ItemId == request.Filter || row.QueueId == request.Filter || row.PageId == request.Filter.ToString())
                    .ToList();

                // The property is looked up case-insensitively, so "user" finds User. A null,
                // empty or unknown name finds no property and falls back to Timestamp.
                var column = typeof(PageReportItem).GetProperty(request.OrderBy ?? "", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                             ?? typeof(PageReportItem).GetProperty(nameof(PageReportItem.Timestamp));
                // Rows are sorted by the reflected property value of each row.
                var ordered = request.Ascending ? rows.OrderBy(column.GetValue) : rows.OrderByDescending(column.GetValue);
                // Count is taken before paging: with 250 matching rows, Skip 200 and no Take, Take
                // defaults to 250 and Items holds the last 50.
                return new ReportSheet()
                {
                    Count = rows.Count,
                    FromDate = from,
                    ToDate = to,
                    Items = ordered.Skip(request.Skip ?? 0).Take(request.Take ?? rows.Count).ToArray()
                };
            }
        }
    }
}
