using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages
{
    /// <summary>
    /// Refreshing of an indexing page's queue list, every Timeout seconds.
    /// </summary>
    public class AutoRefreshConfiguration
    {
        public bool Enabled { get; set; }

        public int Timeout { get; set; } = 60;
    }

    public enum ListDetailThumbnailSize
    {
        None,
        Small,
        Medium,
        Large
    }

    /// <summary>
    /// The actions of an indexing page that can be run on several selected items at once.
    /// </summary>
    public class ListDetailBulkActions
    {
        public List<BulkAction> Actions { get; set; } = new List<BulkAction>();
    }

    /// <summary>
    /// A page action (by id) run on selected items, by "users", "managers" or "administrators".
    /// </summary>
    public class BulkAction : PriraTor.WebApps.Administration.Pages.Indexing.IBulkAction
    {
        public string Id { get; set; }

        public bool Enabled { get; set; }

        public string Access { get; set; }
    }
}
