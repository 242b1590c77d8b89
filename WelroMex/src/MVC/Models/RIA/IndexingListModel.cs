/*
 * Holds what a list of indexed items needs: items, queue, pagination, headers, item and processing
 * counts, URLs, display and access flags, and a set of queues that each have a name, URL and item
 * count.
 */
using System.Collections.Generic;

namespace WelroMex.MVC.Models.RIA
{
    public class IndexingListModel
    {
        public IEnumerable<IndexingItemModel> Items { get; set; }
        /// <summary>
        /// Fully qualified because this QueueModel is in WelroMex.Models.RIA and not in this
        /// namespace.
        /// </summary>
        public WelroMex.Models.RIA.QueueModel Queue { get; set; }
        public bool ShowSummaryByDefault { get; set; }
        public string OverviewUrl { get; set; }
        public string SearchUrl { get; set; }
        public string PageId { get; set; }
        public bool ShowHistoryDetail { get; set; }
        public int ItemCount { get; set; }
        public string PageTitle { get; set; }
        public PaginationModel Pages { get; set; }
        public HeaderModel[] Headers { get; set; }
        public bool HasManagerAccess { get; set; }
        public int PreProcessingCount { get; set; }
        public int ProcessingCount { get; set; }
        public string UploadUrl { get; set; }
        public IEnumerable<QueueSelectionModel> Queues { get; set; }
    }

    public class QueueSelectionModel
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public int Items { get; set; }
    }
}
