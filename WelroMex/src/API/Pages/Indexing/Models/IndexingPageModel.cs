/*
 * Summarises an indexing page for JSON output with its id, name, queues and scan profile ids.
 */
using System;
using Newtonsoft.Json;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class IndexingPageModel
    {
        public string Id { get; set; }

        /// <summary>
        /// Left out of the JSON when null instead of being written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IndexingQueueModel[] Queues { get; set; }

        public string Name { get; set; }

        public Guid[] ScanProfiles { get; set; }
    }
}
