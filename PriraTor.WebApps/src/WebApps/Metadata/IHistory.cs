using System.Collections.Generic;

namespace PriraTor.WebApps.Metadata
{
    /// <summary>
    /// History events in the order they happened.
    /// </summary>
    public interface IHistory : IEnumerable<IHistoryEvent>
    {
    }
}
