/*
 * Resumes a suspended indexing queue through MediatR. guardQueue parses the queue id and loads the
 * queue from the read model. It throws when the queue is missing, the user fails the authorization
 * check, or the status is not Suspended. Handle sends a ResumeQueueCommand only after every check
 * passes, so a failed check sends nothing.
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
    public class ResumeQueueHandler :
        IRequestHandler<ResumeQueue>
    {
        private readonly IPermissionsService _authz;
        private readonly IndexingReadContext _readModel;
        private readonly IMediator _mediator;

        public ResumeQueueHandler(IPermissionsService authz, IndexingReadContext readModel, IMediator mediator)
        {
            _authz = authz;
            _readModel = readModel;
            _mediator = mediator;
        }

        public async Task<Unit> Handle(ResumeQueue request, CancellationToken cancellationToken)
        {
            var queueId = await guardQueue(request);

            await _mediator.Send(new ResumeQueueCommand(queueId), cancellationToken);

            return Unit.Value;
        }

        private async Task<Guid> guardQueue(ResumeQueue request)
        {
            // new Guid throws FormatException for a malformed id and ArgumentNullException for
            // null, before any query runs.
            var queueId = new Guid(request.QueueId);
            var queue = await _readModel.Queues
                .Where(q => q.Id == queueId)
                .FirstOrDefaultAsync();

            // Existence is checked before authorization, so an unknown id raises
            // InvalidOperationException even for users who would fail the check.
            if (queue == null)
            {
                throw new InvalidOperationException();
            }

            if (!_authz.Authorize(request.User, IndexingResource.ForQueue(queueId), IndexingOperations.Queue.Suspend))
            {
                throw new UnauthorizedAccessException();
            }

            // Only a queue whose status is Suspended passes this check; an Open queue or any other
            // status throws.
            if (queue.Status != QueueStatus.Suspended)
            {
                throw new InvalidOperationException("Queue is not open");
            }

            return queueId;
        }
    }
}
