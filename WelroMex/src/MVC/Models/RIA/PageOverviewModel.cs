/*
 * Overview of a page and its queues. Each queue carries stats with an item count and oldest,
 * newest and last times as NodaTime Instant values; the times are nullable, so they may be absent.
 */
using NodaTime;

namespace WelroMex.MVC.Models.RIA
{
    public class IndexingOverviewModel
    {
        public OverviewQueueModel[] Queues { get; set; }
        public OverviewPageModel Page { get; set; }
    }

    public class OverviewPageModel
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
    }

    public class OverviewQueueModel
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public OverviewQueueStatsModel Stats { get; set; }
        public string Id { get; set; }
    }

    public class OverviewQueueStatsModel
    {
        public Instant? Oldest { get; set; }
        public Instant? Newest { get; set; }
        public int Items { get; set; }
        public Instant? Last { get; set; }
    }
}
