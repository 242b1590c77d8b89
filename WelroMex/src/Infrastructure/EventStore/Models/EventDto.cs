/*
 * Holds one stored event: the owning provider's id, a version number, the event payload as bytes
 * and the event's own id.
 */
using System;

namespace WelroMex.Infrastructure.EventStore.Models
{
    internal class EventDto
    {
        public Guid EventProviderId { get; set; }

        public int Version { get; set; }

        public byte[] Event { get; set; }

        public Guid Id { get; set; }
    }
}
