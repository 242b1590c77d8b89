using System.Collections.Generic;
using PriraTor.WebApps.Administration.Fields;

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

        IndexingPageDisplay Display { get; }
    }
}
