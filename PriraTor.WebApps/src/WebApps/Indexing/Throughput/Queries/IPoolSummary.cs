using System;
using NodaTime;

namespace PriraTor.WebApps.Indexing.Throughput.Queries
{
    /// <summary>
    /// An indexing quota pool: how many documents a licence allows to be processed until it
    /// expires, and how many have been.
    /// </summary>
    public interface IPoolSummary
    {
        Guid Id { get; }

        LocalDate Expiry { get; }

        int TotalQuota { get; }

        int UsedQuota { get; }
    }
}
