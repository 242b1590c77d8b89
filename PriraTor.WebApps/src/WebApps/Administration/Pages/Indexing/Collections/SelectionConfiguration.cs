using System;

namespace PriraTor.WebApps.Administration.Pages.Indexing.Collections
{
    /// <summary>
    /// Which parts of an item (subject, artefacts, attachments), which metadata (all, or none) and
    /// which queues' items an output takes.
    /// </summary>
    public class SelectionConfiguration
    {
        public bool Subject { get; set; }

        public bool Artefacts { get; set; }

        public bool Attachments { get; set; }

        public bool AllMetadata { get; set; }

        public Guid[] SelectedQueues { get; set; } = new Guid[0];
    }
}
