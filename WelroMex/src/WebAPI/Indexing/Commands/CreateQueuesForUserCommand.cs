/*
 * MediatR command that carries a principal to its handler, which asks the queue service to ensure
 * queues exist for all pages for that user. The handler passes the cancellation token through and
 * returns Unit.Value because the command yields no result.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Indexing.Services;
using MediatR;

namespace WelroMex.WebAPI.Indexing.Commands
{
    public class CreateQueuesForUserCommand : IRequest
    {
        public CreateQueuesForUserCommand(IPrincipal user)
        {
            User = user;
        }

        public IPrincipal User { get; }
    }

    internal class CreateQueuesForUserCommandHandler : IRequestHandler<CreateQueuesForUserCommand>
    {
        private readonly IQueueService _queueService;

        public CreateQueuesForUserCommandHandler(IQueueService queueService)
        {
            _queueService = queueService;
        }

        public async Task<Unit> Handle(CreateQueuesForUserCommand request, CancellationToken cancellationToken)
        {
            await _queueService.EnsureQueuesCreatedForAllPages(request.User, cancellationToken);
            return Unit.Value;
        }
    }
}
