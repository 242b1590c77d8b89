/*
 * An immutable pool as read from one Pools row, with its quota and consumption as they were at the
 * time of reading.
 */
using System;
using NodaTime;

namespace PriraTor.WebApps.Capture.Throughput
{
    internal class ThroughputPool : IThroughputPool
    {
        public ThroughputPool(Guid id, Guid license, LocalDate expiry, PoolUsage usage)
        {
            Id = id;
            License = license;
            Expiry = expiry;
            Usage = usage;
        }

        public Guid Id { get; }

        public Guid License { get; }

        public LocalDate Expiry { get; }

        public PoolUsage Usage { get; }
    }
}
