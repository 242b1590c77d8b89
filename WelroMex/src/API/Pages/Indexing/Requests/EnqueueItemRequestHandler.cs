/*
 * Handles EnqueueItemRequest. It checks that the injected user holds a fixed administrator role,
 * and only then forwards the item id to the mediator as an EnqueueItemCommand.
 */
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Indexing.Domain.Commands.Item;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class EnqueueItemRequestHandler : IRequestHandler<EnqueueItemRequest, Unit>
    {
        /// <summary>
        /// The user comes from the constructor rather than from the request, so the role check
        /// applies to whatever principal the container supplies.
        /// </summary>
        private readonly IPrincipal _user;

        private readonly IMediator _mediator;
        

        public EnqueueItemRequestHandler(IPrincipal user, IMediator mediator)
        {
            _user = user;
            _mediator = mediator;
        }

        public async Task<Unit> Handle(EnqueueItemRequest request, CancellationToken cancellationToken)
        {
            // Runs before the send, so a caller outside the role gets 403 Forbidden and no command
            // is dispatched.
            guard();

            await _mediator.Send(new EnqueueItemCommand(request.ItemId), cancellationToken);

            return Unit.Value;
        }

        private void guard()
        {
            if (_user.IsInRole("http://ewa.prirator.com.au/security/roles/administrator"))
            {
                return;
            }
            
            throw new HttpResponseException(System.Net.HttpStatusCode.Forbidden);
        }
    }
}
