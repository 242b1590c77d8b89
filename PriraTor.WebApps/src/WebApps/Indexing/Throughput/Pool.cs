/*
 * Carries one pool's figures, set once by the constructor and read-only after, and exposes them
 * through IPoolSummary with a check for remaining quota.
 */
using System;
using NodaTime;
using PriraTor.WebApps.Indexing.Throughput.Queries;

namespace PriraTor.WebApps.Indexing.Throughput
{
    /// <summary>
    /// The quota pool of one licence until its expiry.
    /// </summary>
    public class Pool : IPoolSummary
    {
        public Pool(Guid id, Guid license, LocalDate expiry, int totalQuota, int usedQuota)
        {
            Id = id;
            License = license;
            Expiry = expiry;
            TotalQuota = totalQuota;
            UsedQuota = usedQuota;
        }

        public Guid Id { get; }

        public Guid License { get; }

        public LocalDate Expiry { get; }

        public int TotalQuota { get; }

        public int UsedQuota { get; }

        /// <summary>
        /// The test is strictly less than, so with TotalQuota 100 a UsedQuota of 99 still has quota
        /// but 100 has none. A used count above the total also gives false.
        /// </summary>
        public bool HasQuota => UsedQuota < TotalQuota;
    }
}
