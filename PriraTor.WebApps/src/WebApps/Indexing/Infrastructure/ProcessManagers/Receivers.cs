using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MediatR;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Indexing.ProcessManagers.CreateNewItem;
using PriraTor.WebApps.Indexing.ProcessManagers.PreProcessItem;
using PriraTor.WebApps.Indexing.ProcessManagers.ProcessItem;
using Serilog;

namespace PriraTor.WebApps.Indexing.Infrastructure.ProcessManagers
{
    /// <summary>
    /// A process manager: decides, from an event and its stored state, which commands come next.
    /// </summary>
    public interface IProcessManagerHandler
    {
        IEnumerable<object> Handle(IDomainEvent @event);
    }

    /// <summary>
    /// Hands events to one process manager, each in a process manager scope of its own: the
    /// manager's state changes are committed, then its commands are sent (each on its own, so one
    /// failing command does not stop the others).
    /// </summary>
    public abstract class ManagerReceiver<THandler> where THandler : IProcessManagerHandler
    {
        /// <summary>
        /// Tag of the lifetime scope that owns one process manager unit of work.
        /// </summary>
        public const string ProcessManagerScope = "PriraTor.WebApps.Indexing.ProcessManager";

        private readonly ILifetimeScope _scope;
        private readonly ILogger _logger;

        protected ManagerReceiver(ILifetimeScope scope)
        {
            _scope = scope;
            _logger = Log.ForContext(GetType());
        }

        public Task Receive(IDomainEvent @event) => Receive(@event, true, CancellationToken.None);

        public async Task Receive(IDomainEvent @event, bool dispatch, CancellationToken cancellationToken)
        {
            List<object> commands;
            using (var scope = _scope.BeginLifetimeScope(ProcessManagerScope))
            {
                commands = scope.Resolve<THandler>().Handle(@event).ToList();
                await scope.Resolve<IManagerUnitOfWork>().Commit(cancellationToken);
            }

            if (!dispatch)
                return;

            foreach (var command in commands)
            {
                try
                {
                    using (var scope = _scope.BeginLifetimeScope())
                    {
                        _logger.Debug("Sending {command} after {eventType} {eventId}", command.GetType().Name, @event.GetType().Name, @event.Id);
                        await scope.Resolve<IMediator>().Send(command, cancellationToken);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Command {command} after {eventType} {eventId} failed", command.GetType().Name, @event.GetType().Name, @event.Id);
                }
            }
        }
    }

    public class CreateItemManagerReceiver : ManagerReceiver<CreateItemManagerHandler>
    {
        public CreateItemManagerReceiver(ILifetimeScope scope) : base(scope)
        {
        }
    }

    public class PreProcessItemManagerReceiver : ManagerReceiver<PreProcessItemManagerHandler>
    {
        public PreProcessItemManagerReceiver(ILifetimeScope scope) : base(scope)
        {
        }
    }

    public class ProcessItemManagerReceiver : ManagerReceiver<ProcessItemManagerHandler>
    {
        public ProcessItemManagerReceiver(ILifetimeScope scope) : base(scope)
        {
        }
    }
}
