/*
 * Holds an event provider's id, its type as text and a version number.
 */
using System;

namespace WelroMex.Infrastructure.EventStore.Models
{
    internal class EventProviderDto
    {
        public Guid Id { get; set; }

        public string Type { get; set; }

        public int Version { get; set; }
    }
}
