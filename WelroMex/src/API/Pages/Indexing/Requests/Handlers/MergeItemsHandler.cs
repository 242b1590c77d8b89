/*
 * Handles a MergeItems request in three steps. It first checks queue rules and view permission,
 * then asks the merge service to merge the sources into the target item. It then polls the read
 * model for the sources' Merged status before returning Unit.Value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.Services;
using WelroMex.Util.Polly;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    public class MergeItemsHandler : IRequestHandler<MergeItems, Unit>
    {
        private readonly IndexingReadContext _read;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;
        private readonly IMediator _mediator;
        private readonly IMergeService _service;

        public MergeItemsHandler(IndexingReadContext read, IPermissionsService authz, IPrincipal user, IMediator mediator, IMergeService service)
        {
            _read = read;
            _authz = authz;
            _user = user;
            _mediator = mediator;
            _service = service;
        }

        public async Task<Unit> Handle(MergeItems request, CancellationToken cancellationToken)
        {
            await guard(request);

            await _service.Merge(request.ItemId, request.Payload.Sources);

            // The target is removed from the awaited set. For sources A, B, T with target T, only
            // A and B are polled.
            await waitForProjection(request.Payload.Sources.Except(new []{request.ItemId}));

            return Unit.Value;
        }

        /// <summary>
        /// AllAsync yields true for an empty set, so with no remaining sources the check passes at
        /// once. The delay function gives 100 ms times its argument: 100, 200, 300 ms for 1, 2, 3,
        /// under a 30-second timeout.
        /// </summary>
        private async Task waitForProjection(IEnumerable<System.Guid> payloadSources)
        {
            //wait for all merged into items
            await PollyHelpers.PollWithTimeout<bool>(
                async token => await _read.Items
                    .Where(dto => payloadSources.Any(guid => dto.Id == guid))
                    .AllAsync(dto => dto.Status == ItemStatus.Merged, token),
                b => !b,
                System.TimeSpan.FromSeconds(30),
                i => System.TimeSpan.FromMilliseconds(100 * i),
                default(CancellationToken),
                null);
        }

        private async Task guard(MergeItems request)
        {
            var queues = await _read.Items
                .Where(i => request.Payload.Sources.Any(s => s == i.Id))
                .Select(dto => dto.Queue.Id)
                .Distinct()
                .ToListAsync();

            // Sources spread over two queues, or sources not found in the read model, give a count
            // other than one and a 400 response.
            if (queues.Count != 1)
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            // The user needs view permission on that single queue and on the target item's queue.
            var targetQueues = await _read.Items
                .Where(i => i.Id == request.ItemId)
                .Select(dto => dto.Queue.Id)
                .ToListAsync();
            // If the target item is not found, only the source queue is checked. Any queue that
            // fails authorization yields a 403 response.
            if (queues.Concat(targetQueues).Distinct().Any(q => !_authz.Authorize(_user, IndexingResource.ForQueue(q), "http://webapps.prirator.com/authorization/operations/indexing/queue#view")))
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }
        }
    }
}
