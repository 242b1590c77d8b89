/*
 * Exposes a set of metadata items as a read-only collection.
 */
using System.Collections.Generic;

namespace PriraTor.WebApps.Core.Metadata
{
    public interface IMetadataCollection
    {
        IReadOnlyCollection<IMetaDataItem> Values { get; }
    }
}
