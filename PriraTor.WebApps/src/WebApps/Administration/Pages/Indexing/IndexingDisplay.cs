using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Pages.Indexing
{
    /// <summary>
    /// How an indexing page shows its queues and items. Every section is always present.
    /// </summary>
    public class IndexingDisplay
    {
        public ListDisplay List { get; set; } = new ListDisplay();

        public GeneralDisplay General { get; set; } = new GeneralDisplay();

        public ProcessDisplay Process { get; set; } = new ProcessDisplay();
    }

    /// <summary>
    /// The queue list: its default view ("detail" or "content"), the two views and refreshing.
    /// </summary>
    public class ListDisplay
    {
        public string DefaultView { get; set; }

        public ListContentDisplay Content { get; set; } = new ListContentDisplay();

        public ListDetailDisplay Detail { get; set; } = new ListDetailDisplay();

        public AutoRefreshDisplay AutoRefresh { get; set; } = new AutoRefreshDisplay();
    }

    /// <summary>
    /// The content (card) view of the list.
    /// </summary>
    public class ListContentDisplay
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// The items' metadata can be shown in the list.
        /// </summary>
        public bool EnableMetadata { get; set; }

        /// <summary>
        /// The metadata is shown without being asked for.
        /// </summary>
        public bool ShowMetadata { get; set; }

        public bool ListShowHistory { get; set; }

        /// <summary>
        /// Users choose which metadata is shown; HiddenFields are not shown at first.
        /// </summary>
        public bool CustomMetaDataSelection { get; set; }

        public string[] HiddenFields { get; set; } = new string[0];

        public ThumbnailSize ThumbnailSize { get; set; }
    }

    /// <summary>
    /// The detail (table) view of the list.
    /// </summary>
    public class ListDetailDisplay
    {
        public bool Enabled { get; set; }

        public bool ShowThumbnails { get; set; }

        /// <summary>
        /// The custom columns; empty when custom columns are off.
        /// </summary>
        public IEnumerable<ICustomColumn> Columns { get; set; } = new ICustomColumn[0];

        /// <summary>
        /// Null when none are configured.
        /// </summary>
        public IEnumerable<IBulkAction> BulkActions { get; set; }
    }

    public class AutoRefreshDisplay
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Seconds between refreshes.
        /// </summary>
        public int Timeout { get; set; }
    }

    public class GeneralDisplay
    {
        /// <summary>
        /// Users may upload files into the page's queues.
        /// </summary>
        public bool AllowUploads { get; set; }

        public string PdfViewerZoom { get; set; }

        public string PdfSidebar { get; set; }

        public bool SplitEnabled { get; set; }

        public BadgesDisplay Badges { get; set; } = new BadgesDisplay();
    }

    /// <summary>
    /// Counts of waiting items shown beside the page's menu entry.
    /// </summary>
    public class BadgesDisplay
    {
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// What opens after an item is processed: the next item in the given order, or (None) the list.
    /// </summary>
    public class ProcessDisplay
    {
        public AutoOpenType AutoOpenType { get; set; }

        public AutoOpenOrder AutoOpenOrder { get; set; }
    }

    public enum AutoOpenType
    {
        None,
        DateTimeAdded,
        FileSize,
        Filename,
        AddedDateTime = DateTimeAdded
    }

    public enum AutoOpenOrder
    {
        Lowest,
        Highest,
        Ascending = Lowest,
        Descending = Highest
    }

    public enum ThumbnailSize
    {
        None,
        Small,
        Medium,
        Large,
        NoThumbnail = None
    }

    /// <summary>
    /// A custom column of the detail view.
    /// </summary>
    public interface ICustomColumn
    {
    }

    /// <summary>
    /// Shows the value of the item's metadata (field id) Metadata.
    /// </summary>
    public interface IMetadataColumn : ICustomColumn
    {
        string Metadata { get; }
    }

    /// <summary>
    /// Shows the item's action buttons.
    /// </summary>
    public interface IActionColumn : ICustomColumn
    {
    }

    /// <summary>
    /// Shows the item file's name, creation time or size.
    /// </summary>
    public interface IFileInformationColumn : ICustomColumn
    {
        FileInformationType Information { get; }
    }

    public enum FileInformationType
    {
        Name,
        Created,
        Size
    }

    /// <summary>
    /// An action (by page action id) that can be run on several selected items at once, by the
    /// users of Access: "users", "managers" or "administrators".
    /// </summary>
    public interface IBulkAction
    {
        string Id { get; }

        bool Enabled { get; }

        string Access { get; }
    }

    /// <summary>
    /// The capture (scanning) settings of the page: the custom fields a capture device fills in.
    /// </summary>
    public class CaptureOptions
    {
        public IEnumerable<ICaptureField> Fields { get; set; } = new ICaptureField[0];
    }

    public interface ICaptureField
    {
        string Id { get; }
    }
}
