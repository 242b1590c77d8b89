/*
 * Claims an indexing item for the requesting user. Handle first runs guard, which answers 404 both
 * when the item is missing and when the user may not view its queue. It then reads the item's
 * current claim from the read model. With no claim it sends a ClaimItemCommand with retries and
 * registers a heartbeat. A claim held by the same user only gets a heartbeat, and one held by
 * anyone else gets 409 Conflict.
 */
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing.Domain.Commands.Item;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.Services;
using PriraTor.WebApps.Util;
using MediatR;
using System;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using Microsoft.EntityFrameworkCore;
using Polly;
using Serilog;

namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    public class ClaimItemRequestHandler : IRequestHandler<ClaimItemRequest>
    {
        /// <summary>
        /// Serilog logger that uses this handler's type as its source context.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<ClaimItemRequestHandler>();
        
        private readonly IndexingReadContext _readModel;

        private readonly IPermissionsService _authz;

        private readonly IMediator _mediator;

        /// <summary>
        /// Receives the item and user id after a new claim and again whenever the owner claims the
        /// same item.
        /// </summary>
        private readonly ClaimKeepAlive _claimKeepAlive;

        public ClaimItemRequestHandler(
            IndexingReadContext readModel,
            IPermissionsService authz,
            IMediator mediator,
            ClaimKeepAlive claimKeepAlive)
        {
            _readModel = readModel;
            _authz = authz;
            _mediator = mediator;
            _claimKeepAlive = claimKeepAlive;
        }

        public async Task<Unit> Handle(ClaimItemRequest request, CancellationToken cancellationToken)
        {
            await guard(request);

            // guard has already found an item with this id, so the lookups below run against an
            // existing item.
            var itemId = new Guid(request.ItemId);
            
            // Holds the item's current claim, or null when the item has none.
            var alreadyClaimed = await unclaimed(itemId, request.User);

            if (alreadyClaimed is null)
            {
                _logger.Debug("Item not claimed. Requesting item claim");
                await claimItem(request, cancellationToken, itemId);
                return Unit.Value;
            }
            
            // A claim with a different UserId belongs to someone else; for example, user A
            // claiming an item held by user B gets 409.
            if (! await alreadyClaimedByMe(alreadyClaimed, request.User))
            {
                _logger.Debug("Item already claimed by other user. Returning conflict");
                throw new HttpResponseException(HttpStatusCode.Conflict);
            }

            _logger.Debug("Item already claimed by me. Sending heartbeat");
            // A repeat claim by the owner does not resend the command; it only refreshes the
            // keep-alive.
            sendHeartbeat(itemId, request.User);
            return Unit.Value;
        }

        private async Task<ClaimedDto> unclaimed(Guid itemId, IPrincipal user)
        {
            return await _readModel.Items
                .Where(dto => dto.Id == itemId)
                .Select(i => i.Claimed)
                .FirstOrDefaultAsync();
        }

        private async Task claimItem(ClaimItemRequest request, CancellationToken cancellationToken, Guid itemId)
        {
            // Polly retries the send up to three times after the first attempt, and only on
            // DBConcurrencyException; any other exception, or a fourth concurrency failure,
            // propagates to the caller.
            await Policy
                .Handle<System.Data.DBConcurrencyException>()
                .RetryAsync(3)
                .ExecuteAsync(async () =>
                {
                    await _mediator.Send(new ClaimItemCommand(itemId, request.User.GetUserId(), false, false), cancellationToken);
                });
            
            // Runs only after the command succeeds, so a failed claim registers no heartbeat.
            sendHeartbeat(itemId, request.User);
        }

        private void sendHeartbeat(Guid itemId, IPrincipal user)
        {
            _claimKeepAlive.Heartbeat(itemId, IdentityHelper.GetUserId(user));
        }

        private async Task<bool> alreadyClaimedByMe(ClaimedDto claim, IPrincipal user)
        {
            return claim?.UserId == user.GetUserId();
        }

        private async Task guard(ClaimItemRequest request)
        {
            var item = await _readModel.Items
                .Where(dto => dto.Id == new Guid(request.ItemId))
                .Select(dto => new
                {
                    itemId = dto.Id,
                    claim = dto.Claimed,
                    queueId = dto.Queue.Id
                })
                .FirstOrDefaultAsync();

            if (item == null)
            {
                _logger.Debug("Item {itemId} could not be found", request.ItemId);
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
                
            // A user without view permission on the item's queue gets the same 404 as for a
            // missing item, so the response does not reveal that the item exists.
            if (!_authz.Authorize(request.User, IndexingResource.ForQueue(item.queueId), "http://webapps.prirator.com/authorization/operations/indexing/queue#view"))
            {
                _logger.Debug("Item {itemId} could not be accessed by user {userId}", request.ItemId, IdentityHelper.GetUserId(request.User));
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
        }
    }
}
