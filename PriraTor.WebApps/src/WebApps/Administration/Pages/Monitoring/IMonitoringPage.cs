using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Pages.Monitoring
{
    /// <summary>
    /// A page showing what is in watched folders or indexing queues.
    /// </summary>
    public interface IMonitoringPage : IPage
    {
        IEnumerable<IObservee> Observees { get; }
    }
}
