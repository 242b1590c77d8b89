/*
 * Holds one reported event against a page: when it happened, its type and value, and the page,
 * queue, item and user it concerns, with the names stored beside the ids.
 */
using System;

namespace WelroMex.API.Administration.Reporting.Models
{
    public class PageReportItem
    {
        public Guid Id { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public string EventType { get; set; }
        public string EventValue { get; set; }

        public string PageId { get; set; }
        public string PageName { get; set; }

        public Guid QueueId { get; set; }
        public string QueueName { get; set; }

        public Guid ItemId { get; set; }
        public string ItemName { get; set; }
        public string ItemType { get; set; }

        public string User { get; set; }
    }
}
