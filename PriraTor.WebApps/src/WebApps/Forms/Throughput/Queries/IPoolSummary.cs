using System;
using NodaTime;

namespace PriraTor.WebApps.Forms.Throughput.Queries
{
    /// <summary>
    /// A quota of form submissions granted by a licence until its expiry, and how much of it is used.
    /// </summary>
    public interface IPoolSummary
    {
        Guid Id { get; }

        LocalDate Expiry { get; }

        int TotalQuota { get; }

        int UsedQuota { get; }
    }

    internal class PoolSummary : IPoolSummary
    {
        public Guid Id { get; set; }

        public LocalDate Expiry { get; set; }

        public int TotalQuota { get; set; }

        public int UsedQuota { get; set; }
    }
}
