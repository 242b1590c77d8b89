using System.Collections.Generic;

namespace PriraTor.WebApps.Metadata
{
    /// <summary>
    /// Metadata items in insertion order.
    /// </summary>
    public interface IMetadataCollection : IReadOnlyMetadataCollection
    {
        void Add(IMetaDataItem item);

        /// <summary>
        /// Each item of other replaces the item with the same id, or is appended when there is none.
        /// </summary>
        void Merge(IEnumerable<IMetaDataItem> other);

        /// <summary>
        /// A new collection holding clones of every item.
        /// </summary>
        IMetadataCollection CloneDeep();
    }
}
