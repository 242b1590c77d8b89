using System;
using PriraTor.WebApps.API.Contracts.Shared.Metadata;

namespace WelroMex.API.Shared.Files.Models
{
    public class FileInformation
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Thumbnail Thumbnail { get; set; }
        /// <summary>
        /// Defaults to an empty array so an unset value serialises as [] rather than null.
        /// </summary>
        public MetadataItemModel[] Metadata { get; set; } = new MetadataItemModel[0];
        /// <summary>
        /// Defaults to an empty array so an unset value serialises as [] rather than null.
        /// </summary>
        public HistoryEvent[] History { get; set; } = new HistoryEvent[0];
        public string MimeType { get; set; }
        public long Size { get; set; }
    }

    public class HistoryEvent
    {
        public string Type { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        /// <summary>
        /// Unlike FileInformation.Metadata, this has no default and may be null.
        /// </summary>
        public MetadataItemModel[] Metadata { get; set; }

        /// <summary>
        /// The user's authentication id. Use this when you don't have/need the summary.
        /// </summary>
        public string User { get; set; }
        
        /// <summary>
        /// Get a user model with email and display name with id
        /// </summary>
        public PriraTor.WebApps.Authentication.UserSummary UserSummary { get; set; }
    }
}
