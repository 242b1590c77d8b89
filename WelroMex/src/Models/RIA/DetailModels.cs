using System;
using PriraTor.WebApps.API.Shared.Files.Models;
using WelroMex.API.Pages.Indexing.Models;

namespace WelroMex.Models.RIA
{
    /// <summary>
    /// The detail screen of an item: its page, queue, the item with its files and history, who
    /// works on it, the actions offered and the model handed to the screen's script.
    /// </summary>
    public class DetailModel
    {
        public PageModel Page { get; set; }
        public QueueModel Queue { get; set; }
        public ItemModel Item { get; set; }
        public WelroMex.Models.Shared.ItemMetaDataField[] Fields { get; set; }
        public WelroMex.MVC.Forms.Fields.Vue.VueFieldModel[] VueFields { get; set; }
        public StateModel State { get; set; }
        public ActionModel[] Actions { get; set; } = new ActionModel[0];

        /// <summary>
        /// The queue the item was opened from; null when opened outside a queue.
        /// </summary>
        public Guid? SourceQueueId { get; set; }

        public DetailClientModel ClientModel { get; set; }
    }

    public class DetailClientModel
    {
        public string PageId { get; set; }
        public string QueueId { get; set; }
        public DetailItemModel Item { get; set; }
        public ViewerConfigurationModel Viewer { get; set; }
    }

    public class DetailItemModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public DetailItemFileModel[] Files { get; set; } = new DetailItemFileModel[0];
        public HistoryEvent[] History { get; set; } = new HistoryEvent[0];
        public ItemProcessor[] Processors { get; set; } = new ItemProcessor[0];
    }

    /// <summary>
    /// A file of the item; Include tells whether it goes with the item's output.
    /// </summary>
    public class DetailItemFileModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool Include { get; set; }
    }

    /// <summary>
    /// How the file viewer opens: CanInclude lets the user choose the files that go with the
    /// output, CanSplit lets them split the document.
    /// </summary>
    public class ViewerConfigurationModel
    {
        public bool CanInclude { get; set; }
        public string PdfViewerZoom { get; set; }
        public string PdfSidebar { get; set; }
        public bool CanSplit { get; set; }
    }
}
