/*
 * The metadata and history members of the bundle interface, which is declared across two partial
 * files.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.Bundle
{
    public partial interface IBundle
    {
        IMetadataCollection Metadata { get; set; }

        IEnumerable<IHistoryEvent> History { get; }
    }
}
