/*
 * Models one search hit as an item together with its queue and page. Unlike ItemResult, the item's
 * creation time is a DateTimeOffset and its thumbnail is a Thumbnail object, not raw bytes.
 */
using System;
using WelroMex.API.Shared.Files.Models;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class RIAPageResult
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class RIAQueueResult
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
    }

    public class RIAItemResult
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTimeOffset Created { get; set; }
        public Thumbnail Thumbnail { get; set; }
    }

    public class SearchResult
    {
        public SearchResult(RIAItemResult item, RIAQueueResult queue, RIAPageResult page)
        {
            Item = item;
            Queue = queue;
            Page = page;
        }
        public RIAItemResult Item { get; }
        public RIAQueueResult Queue { get; }
        /// <summary>
        /// Item and Queue can be set only through the constructor, but Page also has a public
        /// setter and can be replaced afterwards.
        /// </summary>
        public RIAPageResult Page { get; set; }
    }
}
