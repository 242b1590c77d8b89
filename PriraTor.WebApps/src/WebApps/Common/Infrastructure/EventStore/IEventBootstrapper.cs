using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Common.Infrastructure.EventStore
{
    /// <summary>
    /// Creates or upgrades the database behind an event storage.
    /// </summary>
    public interface IEventBootstrapper
    {
        Task CreateOrUpgrade(CancellationToken ct);
    }
}
