/*
 * Counts one page's forms by status in a single grouped query, then folds those rows into active,
 * pending and approved totals with FormMapping's status sets. Statuses in none of the sets, such
 * as Deleted, are dropped.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Forms.ReadModel;

namespace PriraTor.WebApps.Forms.Queries
{
    /// <summary>
    /// The counts of the forms of a page: active (being filled in), pending (handed in) and approved.
    /// </summary>
    public class FormPageSummaryQuery : IRequest<FormPageSummary>
    {
        public FormPageSummaryQuery(string pageId)
        {
            PageId = pageId;
        }

        public string PageId { get; }
    }

    public class FormPageSummary
    {
        public long Active { get; set; }
        public long Pending { get; set; }
        public long Approved { get; set; }
    }

    public class FormPageSummaryQueryHandler : IRequestHandler<FormPageSummaryQuery, FormPageSummary>
    {
        private readonly string _connectionString;

        public FormPageSummaryQueryHandler(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<FormPageSummary> Handle(FormPageSummaryQuery request, CancellationToken cancellationToken)
        {
            using (var context = new FormsReadContext(_connectionString))
            {
                // One row comes back per status present; a page with no forms gives an empty list,
                // and all three totals are then zero.
                var counts = await context.Forms.AsNoTracking()
                    .Where(f => f.PageId == request.PageId)
                    .GroupBy(f => f.Status)
                    .Select(g => new { Status = g.Key, Count = g.LongCount() })
                    .ToListAsync(cancellationToken);

                // Example: the rows (0,5), (1,2), (2,4), (5,7) and (6,3) give Active 5, Pending
                // 2+4=6 and Approved 7; the 3 deleted forms are ignored.
                return new FormPageSummary
                {
                    Active = counts.Where(c => c.Status == FormMapping.Active).Sum(c => c.Count),
                    Pending = counts.Where(c => FormMapping.Pending.Contains(c.Status)).Sum(c => c.Count),
                    Approved = counts.Where(c => c.Status == FormMapping.Approved).Sum(c => c.Count)
                };
            }
        }
    }
}
