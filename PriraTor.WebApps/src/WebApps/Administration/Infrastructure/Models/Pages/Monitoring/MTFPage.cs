using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Pages.Monitoring;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring
{
    /// <summary>
    /// Monitoring page as stored in the settings. Pages stored before Observees existed list
    /// their folders in FoldersToMonitor.
    /// </summary>
    public class MTFPage : AppPage
    {
        public MTFPage()
        {
            PageType = PageType.MTFPage;
        }

        public Observee[] Observees { get; set; }
        public List<MonitorFolder> FoldersToMonitor { get; set; }

        /// <summary>
        /// File extensions not shown.
        /// </summary>
        public string ExcludedFileTypes { get; set; }
        public int AutoRefreshPageSeconds { get; set; }
        public bool AllowDownloadingFiles { get; set; }
    }

    [XmlInclude(typeof(DirectoryObservee))]
    [XmlInclude(typeof(IndexingObservee))]
    public abstract class Observee : IObservee
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Enabled { get; set; }

        [XmlIgnore]
        public abstract string Type { get; }

        /// <summary>
        /// Not stored: the monitoring page hands on its own setting.
        /// </summary>
        [XmlIgnore]
        public bool AllowDownloadingFiles { get; set; }
    }

    /// <summary>
    /// Watches a folder.
    /// </summary>
    public class DirectoryObservee : Observee
    {
        public override string Type => "directory";

        public string Path { get; set; }
    }

    /// <summary>
    /// Watches an indexing page's queue, or its queues of one type.
    /// </summary>
    public class IndexingObservee : Observee
    {
        public override string Type => "indexing";

        public string PageId { get; set; }
        public Guid? QueueId { get; set; }
        public Guid? QueueTypeId { get; set; }
    }

    public class MonitorFolder
    {
        public string FolderName { get; set; }
        public string DisplayName { get; set; }
        public string FolderLocation { get; set; }
        public int DisplayOrder { get; set; }
    }
}
