/*
 * Plain data holders describing a monitored node and the observee it belongs to; Modified and
 * Count are nullable, so either can be left unset.
 */
using System;

namespace WelroMex.API.Pages.Monitoring.Models
{
    public class NodeSummary
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public DateTimeOffset? Modified { get; set; }

        public int? Count { get; set; }
    }

    public class ObserveeSummary
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }
    }
}
