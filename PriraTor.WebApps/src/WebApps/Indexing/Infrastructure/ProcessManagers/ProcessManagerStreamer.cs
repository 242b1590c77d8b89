using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Features.Indexed;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using Serilog;

namespace PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers
{
    /// <summary>
    /// Hands the events of the indexing event store, in the order they were saved, to the three
    /// process managers, and keeps the position of the last one handed on in the process manager
    /// storage.
    /// </summary>
    public class ProcessManagerStreamer
    {
        private const int BatchSize = 100;

        private readonly ILifetimeScope _scope;
        private readonly IEventStorage<IDomainEvent> _storage;
        private readonly ILogger _logger = Log.ForContext<ProcessManagerStreamer>();

        public ProcessManagerStreamer(ILifetimeScope scope, IIndex<string, IEventStorage<IDomainEvent>> storages)
        {
            _scope = scope;
            _storage = storages["indexing"];
        }

        public Task Project(CancellationToken cancellationToken) => Stream(true, cancellationToken);

        /// <summary>
        /// With dispatch off the managers rebuild their states from the events without sending any
        /// command.
        /// </summary>
        internal async Task Stream(bool dispatch, CancellationToken cancellationToken)
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var events = (await _storage.GetEventsSince(position(), BatchSize)).ToList();
                if (!events.Any())
                    return;

                foreach (var @event in events)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    await _scope.Resolve<CreateItemManagerReceiver>().Receive(@event, dispatch, cancellationToken);
                    await _scope.Resolve<PreProcessItemManagerReceiver>().Receive(@event, dispatch, cancellationToken);
                    await _scope.Resolve<ProcessItemManagerReceiver>().Receive(@event, dispatch, cancellationToken);

                    using (var scope = _scope.BeginLifetimeScope(CreateItemManagerReceiver.ProcessManagerScope))
                    {
                        var unitOfWork = scope.Resolve<IManagerUnitOfWork>();
                        unitOfWork.Position = @event.Id;
                        await unitOfWork.Commit(cancellationToken);
                    }
                }

                _logger.Debug("Process managers received {count} events", events.Count);
            }
        }

        internal Guid? position()
        {
            using (var scope = _scope.BeginLifetimeScope(CreateItemManagerReceiver.ProcessManagerScope))
            {
                return scope.Resolve<IManagerUnitOfWork>().Position;
            }
        }
    }

    /// <summary>
    /// Rebuilds the process manager states from the event store when the storage holds none (the
    /// memory storage after a start), so that no command of the past is sent again.
    /// </summary>
    public class ProcessManagerReplay
    {
        private readonly ProcessManagerStreamer _streamer;
        private readonly ILogger _logger = Log.ForContext<ProcessManagerReplay>();

        public ProcessManagerReplay(ProcessManagerStreamer streamer)
        {
            _streamer = streamer;
        }

        public async Task Replay(CancellationToken cancellationToken)
        {
            if (_streamer.position() != null)
                return;

            _logger.Information("Rebuilding indexing process managers from the event store");
            await _streamer.Stream(false, cancellationToken);
        }
    }
}
