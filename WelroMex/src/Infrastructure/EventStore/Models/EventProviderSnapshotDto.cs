/*
 * Holds one snapshot of an event provider: the provider id, a version number and the snapshot
 * bytes.
 */
using System;

namespace WelroMex.Infrastructure.EventStore.Models
{
    internal class EventProviderSnapshotDto
    {
        public Guid EventProviderId { get; set; }

        public int Version { get; set; }

        public byte[] Snapshot { get; set; }
    }
}
