using System.Collections.Generic;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;

namespace PriraTor.WebApps.Administration.Pages.Indexing
{
    /// <summary>
    /// An action on an indexing item ("approve", "route", "exception", ...) and the processing
    /// stages it runs.
    /// </summary>
    public interface IActionConfiguration
    {
        string Id { get; }

        string Name { get; }

        IEnumerable<IProcessorStage> Stages { get; }
    }
}
