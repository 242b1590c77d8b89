using System;
using PriraTor.WebApps.API.Contracts.Shared.Metadata;

namespace PriraTor.WebApps.API.Shared.Files.Models
{
    /// <summary>
    /// API form of a history event; MetadataProfile maps history events to it.
    /// </summary>
    public class HistoryEvent
    {
        public string Type { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public MetadataItemModel[] Metadata { get; set; }

        /// <summary>
        /// The authentication id of the user.
        /// </summary>
        public string User { get; set; }
    }
}
