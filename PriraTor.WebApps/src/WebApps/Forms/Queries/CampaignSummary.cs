/*
 * Turns a query of campaign records into summaries that carry per-status form counts. For first
 * runs the campaign query. One grouped query over Forms then counts the forms per campaign and
 * status, and those rows are summed in memory into active, pending and approved with FormMapping's
 * status sets. That is two round trips however many campaigns are asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Forms.ReadModel;

namespace PriraTor.WebApps.Forms.Queries
{
    /// <summary>
    /// Derived only from the record's Closed flag; a passed expiry does not make a campaign Closed.
    /// </summary>
    public enum CampaignStatus
    {
        Open,
        Closed
    }

    /// <summary>
    /// A campaign with the counts of its forms: active (being filled in), pending (handed in) and
    /// approved.
    /// </summary>
    public interface ICampaignSummary
    {
        Guid Id { get; }
        string PageId { get; }
        string Name { get; }
        CampaignStatus Status { get; }
        DateTimeOffset? Expiry { get; }

        /// <summary>
        /// The expiry has passed.
        /// </summary>
        bool Expired { get; }

        long Active { get; }
        long Pending { get; }
        long Approved { get; }
    }

    internal class CampaignSummary : ICampaignSummary
    {
        public Guid Id { get; set; }
        public string PageId { get; set; }
        public string Name { get; set; }
        public CampaignStatus Status { get; set; }
        public DateTimeOffset? Expiry { get; set; }
        /// <summary>
        /// Worked out against the current UTC time on each read, so a summary that is held on to
        /// can turn expired later.
        /// </summary>
        public bool Expired => Expiry.HasValue && Expiry.Value < DateTimeOffset.UtcNow;
        public long Active { get; set; }
        public long Pending { get; set; }
        public long Approved { get; set; }

        /// <summary>
        /// The summaries of these campaigns, with their form counts, in the given order.
        /// </summary>
        public static async Task<ICampaignSummary[]> For(FormsReadContext context, IQueryable<CampaignRecord> campaigns, CancellationToken ct)
        {
            var records = await campaigns.AsNoTracking().ToListAsync(ct);
            // The ids are made nullable to match FormRecord.CampaignId, so the Contains test
            // compares like types; forms with no campaign never match.
            var ids = records.Select(c => (Guid?)c.Id).ToList();
            // Grouping runs in the database, so only one row per campaign and status comes back.
            // Example: campaign A with 2 IncompleteForm, 1 Submitted and 3 Held forms yields the
            // rows (A,0,2), (A,2,1) and (A,3,3).
            var counts = await context.Forms.AsNoTracking()
                .Where(f => ids.Contains(f.CampaignId))
                .GroupBy(f => new { f.CampaignId, f.Status })
                .Select(g => new { g.Key.CampaignId, g.Key.Status, Count = g.LongCount() })
                .ToListAsync(ct);

            // Sums one campaign's rows whose status passes the test; a campaign with no forms gets
            // zero. Continuing the example: Active 2, Pending 1+3=4, Approved 0. Deleted forms
            // fall in none of the sets and are not counted.
            long count(Guid id, Func<int, bool> status) => counts.Where(c => c.CampaignId == id && status(c.Status)).Sum(c => c.Count);

            // Records are mapped in the order they were loaded, so the caller's ordering survives.
            return records.Select(c => (ICampaignSummary)new CampaignSummary
            {
                Id = c.Id,
                PageId = c.PageId,
                Name = c.Name,
                Status = c.Closed ? CampaignStatus.Closed : CampaignStatus.Open,
                Expiry = c.Expiry.HasValue ? FormMapping.Utc(c.Expiry.Value) : (DateTimeOffset?)null,
                Active = count(c.Id, s => s == FormMapping.Active),
                Pending = count(c.Id, s => FormMapping.Pending.Contains(s)),
                Approved = count(c.Id, s => s == FormMapping.Approved)
            }).ToArray();
        }
    }
}
