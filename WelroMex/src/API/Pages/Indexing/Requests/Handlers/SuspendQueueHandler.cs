/*
 * Suspends an open indexing queue through MediatR. guardQueue turns the request's queue id into a
 * Guid and reads the queue from the read model. It throws when the queue does not exist, the user
 * is not authorized to suspend it, or its status is not Open. Handle sends a SuspendQueueCommand
 * only after all three checks pass.
 */
using AutoMapper;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing.Domain.Commands.Queue;
using PriraTor.WebApps.Indexing.ReadModel;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    public class SuspendQueueHandler :
        IRequestHandler<SuspendQueue>
    {
        private readonly IPermissionsService _authz;
        private readonly IndexingReadContext _readModel;
        private readonly IMediator _mediator;

        public SuspendQueueHandler(IPermissionsService authz, IndexingReadContext readModel, IMediator mediator)
        {
            _authz = authz;
            _readModel = readModel;
            _mediator = mediator;
        }

        public async Task<Unit> Handle(SuspendQueue request, CancellationToken cancellationToken)
        {
            var queueId = await guardQueue(request);

            await _mediator.Send(new SuspendQueueCommand(queueId), cancellationToken);

            return Unit.Value;
        }

        private async Task<Guid> guardQueue(SuspendQueue request)
        {
            // A malformed id throws FormatException here and a null id throws
            // ArgumentNullException, before the read model is queried.
            var queueId = new Guid(request.QueueId);
            var queue = await _readModel.Queues
                .Where(q => q.Id == queueId)
                .FirstOrDefaultAsync();

            // The lookup comes before authorization, so a missing queue gives
            // InvalidOperationException whatever the user's permissions.
            if (queue == null)
            {
                throw new InvalidOperationException();
            }

            if (!_authz.Authorize(request.User, IndexingResource.ForQueue(queueId), IndexingOperations.Queue.Suspend))
            {
                throw new UnauthorizedAccessException();
            }

            // Only Open queues can be suspended; a Suspended queue or any other status throws
            // here.
            if (queue.Status != QueueStatus.Open)
            {
                throw new InvalidOperationException("Queue is not open");
            }

            return queueId;
        }
    }
}
