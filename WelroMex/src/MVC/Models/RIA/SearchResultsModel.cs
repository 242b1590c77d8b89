/*
 * View models for indexing search and item history. Search results nest as pages, each holding
 * queues, each holding items, alongside an IndexingSearchConfig with the searchable pages and the
 * user's selection. History entries pair an event with an optional timestamp and user.
 */
using System;
using System.Collections.Generic;
using System.Web;
using WelroMex.New_Core.Interfaces.Types;

namespace WelroMex.MVC.Models.RIA
{
    public class IndexingItemHistoryModel
    {
        public IndexingHistoryEventModel Event { get; set; }
        public DateTime? Timestamp { get; set; }
        public UserModel User { get; set; }
        public string Comments { get; set; }
    }

    /// <summary>
    /// Adds an upload Status to a history entry.
    /// </summary>
    public class UploadItemHistoryModel : IndexingItemHistoryModel
    {
        public string Status { get; set; }
    }

    public class UserModel{
        public string Name { get; set; }
        public string Id { get; set; }
    }

    public class IndexingOverviewItemModel
    {
        public string FolderName { get; set; }
        /// <summary>
        /// The count and the oldest date are held as strings, ready for display.
        /// </summary>
        public string FolderCount { get; set; }
        public string OldestItemDate { get; set; }
        public string ViewUrl { get; set; }
    }

    public class IndexingSearchResultsPagesModel
    {
        public IndexingSearchConfig SearchConfig { get; set; }
        public IEnumerable<IndexingSearchResultsPageModel> ResultsPages { get; set; }
    }

    public class IndexingSearchResultsPageModel
    {
        public string PageName { get; set; }
        public string PageId { get; set; }
        /// <summary>
        /// ViewUrl, like the queue model's Items and Queue, can be set only inside this assembly.
        /// </summary>
        public string ViewUrl { get; internal set; }
        public IEnumerable<IndexingSearchResultsQueueModel> Queues { get; set; }
    }

    public class IndexingSearchResultsQueueModel
    {
        public IEnumerable<IndexingItemModel> Items { get; internal set; }
        public IndexingQueue Queue { get; internal set; }
    }
    
    public class IndexingSearchConfig
    {
        public IEnumerable<ISearchablePage> SearchablePages { get; set; }
        /// <summary>
        /// SelectedPages, SelectedField and SearchValue hold the user's query, while
        /// SearchablePages lists what can be chosen.
        /// </summary>
        public string[] SelectedPages { get; set; }
        public string SelectedField { get; set; }
        public string SearchValue { get; set; }
    }
}
