using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using PriraTor.WebApps.Indexing.Domain.Commands.Item;

namespace PriraTor.WebApps.Indexing.Services
{
    public class ItemService
    {
        private readonly IMediator _mediator;

        public ItemService(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// Moves the item to another queue, where it stays at work; done by the current user.
        /// </summary>
        public Task MoveToQueue(Guid itemId, Guid queueId, CancellationToken cancellationToken) =>
            _mediator.Send(new MoveItemCommand(itemId, queueId, Thread.CurrentPrincipal?.Identity?.Name), cancellationToken);
    }
}
