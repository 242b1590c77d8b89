using System;
using WelroMex.API.Pages.Models;

namespace WelroMex.API.Pages.Indexing.Models
{
    /// <summary>
    /// Queue overview returned to the page, including the caller's permissions on it.
    /// </summary>
    public class QueueDetails
    {
        /// <summary>
        ///     Queue ID
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        ///     Queue name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Queue type
        /// </summary>
        public QueueTypeModel Type { get; set; }

        /// <summary>
        ///     Parent page ID
        /// </summary>
        public PageSummary Page { get; set; }

        /// <summary>
        ///     Number of items in queue
        /// </summary>
        public long Items { get; set; }

        /// <summary>
        ///     Number of running/errored preprocessing operations
        /// </summary>
        public PreProcessingSummary PreProcessing { get; set; }

        /// <summary>
        ///     Number of running/errored processing operations
        /// </summary>
        public ProcessingSummary Processing { get; set; }

        /// <summary>
        ///     If user has permission to overview queue 
        /// </summary>
        public bool CanOverview { get; set; }

        /// <summary>
        ///     If user has permission to search queue
        /// </summary>
        public bool CanSearch { get; set; }
    }
}
