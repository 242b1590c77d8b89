using System;

namespace PriraTor.WebApps.Administration.Pages.Monitoring
{
    /// <summary>
    /// Something a monitoring page watches.
    /// </summary>
    public interface IObservee
    {
        Guid Id { get; }

        string Name { get; }

        bool Enabled { get; }

        /// <summary>
        /// The kind of observee: "directory" or "indexing".
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Whether the files below it may be downloaded (the page's setting).
        /// </summary>
        bool AllowDownloadingFiles { get; }
    }
}
