/*
 * Lists one page's forms in slices. The handler stacks the request's filters on the page's
 * FormRecords, counts every match for Total, then fetches the requested slice newest change first.
 * It loads that slice's payments in one further query and maps each record with
 * FormMapping.ToForm.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Forms.ReadModel;

namespace PriraTor.WebApps.Forms.Queries
{
    /// <summary>
    /// A page of the forms of a page, newest change first, narrowed by the optional filters; deleted
    /// forms only when asked for by status. Before and After compare with the last change.
    /// </summary>
    public class FormsQuery : IRequest<FormsQueryResult>
    {
        public FormsQuery(string pageId)
        {
            PageId = pageId;
        }

        public string PageId { get; }
        public Guid? CampaignId { get; set; }
        public DateTimeOffset? Before { get; set; }
        public DateTimeOffset? After { get; set; }
        /// <summary>
        /// The slice holds 20 forms unless set; Offset starts at zero.
        /// </summary>
        public long Limit { get; set; } = 20;
        public long Offset { get; set; }
        public FormStatus[] Status { get; set; }
        public string Token { get; set; }
        public string Username { get; set; }
    }

    public class FormsQueryResult
    {
        public long Limit { get; set; }
        public long Offset { get; set; }
        public Form[] Forms { get; set; }
        public long Total { get; set; }
    }

    public class FormsQueryHandler : IRequestHandler<FormsQuery, FormsQueryResult>
    {
        private readonly string _connectionString;

        public FormsQueryHandler(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<FormsQueryResult> Handle(FormsQuery request, CancellationToken cancellationToken)
        {
            using (var context = new FormsReadContext(_connectionString))
            {
                var forms = context.Forms.AsNoTracking().Where(f => f.PageId == request.PageId);
                if (request.CampaignId.HasValue)
                    forms = forms.Where(f => f.CampaignId == request.CampaignId);
                if (request.Before.HasValue)
                {
                    // Stored times are UTC DateTimes, so the bound is converted to UTC before the
                    // comparison. Both Before and After are exclusive.
                    var before = request.Before.Value.UtcDateTime;
                    forms = forms.Where(f => f.Modified < before);
                }

                if (request.After.HasValue)
                {
                    var after = request.After.Value.UtcDateTime;
                    forms = forms.Where(f => f.Modified > after);
                }

                // An explicit status list is the only way to get Deleted forms; a null or empty
                // list means every status except Deleted.
                if (request.Status != null && request.Status.Length > 0)
                {
                    // Statuses are stored as ints, so the list is converted for the Contains test.
                    var statuses = request.Status.Select(s => (int)s).ToList();
                    forms = forms.Where(f => statuses.Contains(f.Status));
                }
                else
                {
                    forms = forms.Where(f => f.Status != (int)FormStatus.Deleted);
                }

                if (!string.IsNullOrEmpty(request.Token))
                    forms = forms.Where(f => f.Token == request.Token);
                // Matches either the user who last handed the form in or the contact's user id.
                if (!string.IsNullOrEmpty(request.Username))
                    forms = forms.Where(f => f.User == request.Username || f.ContactUserId == request.Username);

                // Counted before Skip and Take, so Total is the full number of matches. Example:
                // with Total 95, Offset 40 and Limit 20, the 41st to 60th most recently changed
                // forms are returned.
                var total = await forms.LongCountAsync(cancellationToken);
                var records = await forms.OrderByDescending(f => f.Modified)
                    .Skip((int)request.Offset)
                    .Take((int)request.Limit)
                    .ToListAsync(cancellationToken);

                // All payments of the slice are fetched together rather than one query per form;
                // forms without a PaymentId get a null Payment.
                var paymentIds = records.Where(r => r.PaymentId.HasValue).Select(r => r.PaymentId.Value).ToList();
                var payments = await context.Payments.AsNoTracking().Where(p => paymentIds.Contains(p.Id)).ToListAsync(cancellationToken);

                return new FormsQueryResult
                {
                    Limit = request.Limit,
                    Offset = request.Offset,
                    Total = total,
                    Forms = records.Select(r => FormMapping.ToForm(r, payments.FirstOrDefault(p => p.Id == r.PaymentId))).ToArray()
                };
            }
        }
    }
}
