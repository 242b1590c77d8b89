using System;

namespace PriraTor.WebApps.Administration.Pages.Indexing.Collections
{
    /// <summary>
    /// Which metadata (all, or none) and which queues' items an output takes.
    /// </summary>
    public class SelectionConfiguration
    {
        public bool AllMetadata { get; set; }

        public Guid[] SelectedQueues { get; set; } = new Guid[0];
    }
}
