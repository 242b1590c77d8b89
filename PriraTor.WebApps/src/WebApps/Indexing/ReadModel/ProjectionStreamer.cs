using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using Serilog;

namespace PriraTor.WebApps.Indexing.ReadModel
{
    /// <summary>
    /// Brings the read model up to date with the indexing event store: the events saved after the
    /// read model's position are projected in batches until none is left.
    /// </summary>
    public class ProjectionStreamer
    {
        private const int BatchSize = 200;

        private readonly IEventStorage<IDomainEvent> _storage;
        private readonly IReadProjector _projector;
        private readonly ILogger _logger = Log.ForContext<ProjectionStreamer>();

        public ProjectionStreamer(IEventStorage<IDomainEvent> storage, IReadProjector projector)
        {
            _storage = storage;
            _projector = projector;
        }

        public async Task Project(CancellationToken cancellationToken)
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var position = await _projector.Position(cancellationToken);
                var events = (await _storage.GetEventsSince(position, BatchSize)).ToList();
                if (!events.Any())
                    return;

                _logger.Debug("Projecting {count} events after {position}", events.Count, position);
                await _projector.Project(events, cancellationToken);
            }
        }
    }
}
