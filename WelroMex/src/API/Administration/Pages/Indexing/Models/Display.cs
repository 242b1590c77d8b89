namespace WelroMex.API.Administration.Pages.Indexing.Models
{
    /// <summary>
    /// How the page shows its queue list, its items and what opens after an item is processed.
    /// </summary>
    public class Display
    {
        public DisplayList List { get; set; } = new DisplayList();

        public DisplayDetail Detail { get; set; } = new DisplayDetail();

        public DisplayGeneral General { get; set; } = new DisplayGeneral();
    }

    /// <summary>
    /// The queue list: the view it opens in ("detail" or "content"), the two views and refreshing.
    /// </summary>
    public class DisplayList
    {
        public string DefaultView { get; set; }

        public AutoRefreshOptions AutoRefresh { get; set; }

        public DisplayListContent Content { get; set; } = new DisplayListContent();

        public DisplayListDetail Detail { get; set; } = new DisplayListDetail();
    }

    public class DisplayListContent
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// The items' metadata can be shown; DefaultShowMetadata shows it without being asked.
        /// </summary>
        public bool EnableMetadata { get; set; }

        public bool DefaultShowMetadata { get; set; }

        public bool ListShowHistory { get; set; }

        /// <summary>
        /// Users choose the metadata shown; HiddenFields are not shown at first.
        /// </summary>
        public bool CustomMetaDataSelection { get; set; }

        public string[] HiddenFields { get; set; } = new string[0];

        public DetailThumbnailSize ThumbnailSize { get; set; }
    }

    public class DisplayListDetail
    {
        public bool Enabled { get; set; }

        public bool ShowThumbnails { get; set; }

        public bool EnableCustomColumns { get; set; }

        public CustomColumn[] CustomColumns { get; set; } = new CustomColumn[0];

        /// <summary>
        /// Null when the page offers none.
        /// </summary>
        public WelroMex.API.Administration.Shared.Queues.Models.BulkActions BulkActions { get; set; }
    }

    /// <summary>
    /// Refreshes the list every Timeout seconds.
    /// </summary>
    public class AutoRefreshOptions
    {
        public bool Enabled { get; set; }

        public int Timeout { get; set; }
    }

    /// <summary>
    /// After an item is processed, the next one opens when AutoOpenEnabled: AutoOpenType is
    /// "oldest", "newest", "smallest", "largest", "az" or "za".
    /// </summary>
    public class DisplayDetail
    {
        public bool AutoOpenEnabled { get; set; }

        public string AutoOpenType { get; set; }
    }

    public class DisplayGeneral
    {
        public bool ShowBadges { get; set; }

        public string PdfViewerZoom { get; set; }

        public string PdfSidebar { get; set; }

        public bool SplitEnabled { get; set; }
    }
}
