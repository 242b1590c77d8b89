using System;
using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Indexing.Domain.PreProcessor;

namespace PriraTor.WebApps.Administration.Pages.Indexing
{
    /// <summary>
    /// An indexing page: its fields, its queue types and the actions users can take on an item.
    /// </summary>
    public interface IIndexingPage : IPage
    {
        IEnumerable<Field> Fields { get; }

        IEnumerable<IQueueType> QueueTypes { get; }

        /// <summary>
        /// The enabled actions only.
        /// </summary>
        IEnumerable<IActionConfiguration> Actions { get; }

        /// <summary>
        /// Null when the page is in no group.
        /// </summary>
        IndexingPageGroup Group { get; }

        IndexingDisplay Display { get; }

        /// <summary>
        /// The stages of the page's pre-processing pipeline, in order.
        /// </summary>
        IEnumerable<IPreProcessorStage> PreProcessors { get; }

        CaptureOptions Capture { get; }

        /// <summary>
        /// The scan profiles capture devices use for the page.
        /// </summary>
        IEnumerable<Guid> ScanProfiles { get; }
    }
}
