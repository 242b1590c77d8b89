/*
 * Closes an indexing queue in response to a CloseQueue request. guardQueue parses the id, loads
 * the queue from the read model, and checks that it exists, that the caller may close it, that it
 * is not already closed and that no items remain. Only when all of these pass does Handle send a
 * CloseQueueCommand through the mediator. Every failed check throws, so no command is sent.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing.Domain.Commands.Queue;
using PriraTor.WebApps.Indexing.ReadModel;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    public class CloseQueueHandler : IRequestHandler<CloseQueue>
    {
        private readonly IPermissionsService _authz;
        private readonly IndexingReadContext _readModel;
        private readonly IMediator _mediator;

        public CloseQueueHandler(IPermissionsService authz, IndexingReadContext readModel, IMediator mediator)
        {
            _authz = authz;
            _readModel = readModel;
            _mediator = mediator;
        }

        #region Implementation of IRequestHandler<in CloseQueue>
        public async Task<Unit> Handle(CloseQueue request, CancellationToken cancellationToken)
        {
            var id = await guardQueue(request);

            await _mediator.Send(new CloseQueueCommand(id), cancellationToken);

            return Unit.Value;
        }
        #endregion

        /// <summary>
        /// Checks run in a fixed order, so a missing queue is reported with
        /// InvalidOperationException before the Close permission is checked.
        /// </summary>
        private async Task<Guid> guardQueue(CloseQueue request)
        {
            // The Guid constructor throws FormatException when QueueId is not a GUID string.
            var id = new Guid(request.QueueId);
            var queue = await _readModel.Queues
                .Where(q => q.Id == id)
                .FirstOrDefaultAsync();

            if (queue == null)
                throw new InvalidOperationException();

            if (!_authz.Authorize(request.User, IndexingResource.ForQueue(id), IndexingOperations.Queue.Close))
                throw new UnauthorizedAccessException();

            if (queue.Status == QueueStatus.Closed)
                throw new InvalidOperationException("Queue is already closed");

            // A second query over the same queue: any item whose status is not Completed blocks
            // closing, while a queue with no items passes.
            if (await _readModel.Queues
                .Where(q => q.Id == id)
                .SelectMany(q => q.Items)
                .Where(dto => dto.Status != ItemStatus.Completed)
                .AnyAsync())
                throw new InvalidOperationException("Queue still contains items");

            return id;
        }
    }
}
