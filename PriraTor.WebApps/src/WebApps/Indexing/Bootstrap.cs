using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers;
using PriraTor.WebApps.Indexing.ReadModel;
using Serilog;

namespace PriraTor.WebApps.Indexing
{
    /// <summary>
    /// Prepares the indexing storage at start: creates or upgrades the event store, the read model
    /// and the process manager storage, then rebuilds the process managers when their storage is
    /// new.
    /// </summary>
    public class Bootstrap
    {
        private readonly IEventBootstrapper _events;
        private readonly IReadBootstrap _read;
        private readonly IProcessManagerBootstrap _processManagers;
        private readonly ProcessManagerReplay _replay;
        private readonly ILogger _logger = Log.ForContext<Bootstrap>();

        public Bootstrap(IEventBootstrapper events, IReadBootstrap read, IProcessManagerBootstrap processManagers, ProcessManagerReplay replay)
        {
            _events = events;
            _read = read;
            _processManagers = processManagers;
            _replay = replay;
        }

        public async Task Run(CancellationToken cancellationToken)
        {
            _logger.Information("Preparing indexing storage");
            await _events.CreateOrUpgrade(cancellationToken);
            await _read.CreateOrUpgrade(cancellationToken);
            await _processManagers.CreateOrUpgrade(cancellationToken);
            await _replay.Replay(cancellationToken);
            _logger.Information("Indexing storage ready");
        }
    }
}
