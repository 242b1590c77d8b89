/*
 * Handles queue lifecycle requests sent through MediatR against the event-sourced Queue aggregate.
 * Opening creates and stores a new queue; suspend, resume and close each load an existing queue,
 * call one domain method and commit the unit of work.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.Indexing.Commands;

namespace PriraTor.WebApps.Indexing.Domain.Commands.Queue
{
    using Queue = PriraTor.WebApps.Indexing.Domain.Queue.Queue;

    /// <summary>
    /// Opens a queue; answers its id.
    /// </summary>
    public class CreateQueueCommand : IRequest<Guid>
    {
        /// <summary>
        /// The options are not checked here; the handler reads only QueueTypeId and Name from them.
        /// </summary>
        public CreateQueueCommand(OpenQueueConfiguration options)
        {
            Options = options;
        }

        public OpenQueueConfiguration Options { get; }
    }

    public class SuspendQueueCommand : IRequest
    {
        public SuspendQueueCommand(Guid queueId)
        {
            QueueId = queueId;
        }

        public Guid QueueId { get; }
    }

    public class ResumeQueueCommand : IRequest
    {
        public ResumeQueueCommand(Guid queueId)
        {
            QueueId = queueId;
        }

        public Guid QueueId { get; }
    }

    public class CloseQueueCommand : IRequest
    {
        public CloseQueueCommand(Guid queueId)
        {
            QueueId = queueId;
        }

        public Guid QueueId { get; }
    }

    internal class QueueCommandHandlers :
        IRequestHandler<CreateQueueCommand, Guid>,
        IRequestHandler<SuspendQueueCommand>,
        IRequestHandler<ResumeQueueCommand>,
        IRequestHandler<CloseQueueCommand>
    {
        private readonly IRepository<IDomainEvent> _repository;

        public QueueCommandHandlers(IRepository<IDomainEvent> repository)
        {
            _repository = repository;
        }

        public async Task<Guid> Handle(CreateQueueCommand request, CancellationToken cancellationToken)
        {
            // Only the queue type and name reach the aggregate. The id returned below is the one
            // Open assigned.
            var queue = Queue.Open(request.Options.QueueTypeId, request.Options.Name);
            _repository.Add(queue);
            // The commit comes before the id is returned, so the caller receives the id of a
            // stored queue.
            await _repository.UnitOfWork.Commit(cancellationToken);
            return queue.Id;
        }

        public Task<Unit> Handle(SuspendQueueCommand request, CancellationToken cancellationToken) =>
            change(request.QueueId, queue => queue.Suspend(), cancellationToken);

        public Task<Unit> Handle(ResumeQueueCommand request, CancellationToken cancellationToken) =>
            change(request.QueueId, queue => queue.Resume(), cancellationToken);

        public Task<Unit> Handle(CloseQueueCommand request, CancellationToken cancellationToken) =>
            change(request.QueueId, queue => queue.Close(), cancellationToken);

        /// <summary>
        /// Shared by suspend, resume and close. An unknown id throws before any change, and an
        /// exception from the domain method skips the commit.
        /// </summary>
        private async Task<Unit> change(Guid queueId, Action<Queue> change, CancellationToken cancellationToken)
        {
            var queue = _repository.Get<Queue>(queueId) ?? throw new InvalidOperationException($"Queue {queueId} does not exist");
            change(queue);
            await _repository.UnitOfWork.Commit(cancellationToken);
            return Unit.Value;
        }
    }
}
