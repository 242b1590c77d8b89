using System;
using NodaTime;

namespace PriraTor.WebApps.Capture.Throughput
{
    /// <summary>
    /// A quota of captures granted by one licence until its expiry.
    /// </summary>
    public interface IThroughputPool
    {
        Guid Id { get; }

        /// <summary>
        /// The id of the licence that granted the pool.
        /// </summary>
        Guid License { get; }

        LocalDate Expiry { get; }

        PoolUsage Usage { get; }
    }

    public class PoolUsage
    {
        public PoolUsage(long quota, long consumed)
        {
            Quota = quota;
            Consumed = consumed;
        }

        public long Quota { get; }

        public long Consumed { get; }
    }
}
