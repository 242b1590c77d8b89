using System.Collections.Generic;

namespace PriraTor.WebApps.Metadata
{
    public interface IReadOnlyMetadataCollection : IEnumerable<IMetaDataItem>
    {
        /// <summary>
        /// The first item with the given id, or null when there is none.
        /// </summary>
        IMetaDataItem this[string id] { get; }
    }
}
