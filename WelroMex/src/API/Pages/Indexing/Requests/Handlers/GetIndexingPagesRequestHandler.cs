/*
 * Builds the list of indexing pages the current principal may see, each with its open queues and
 * pending item counts. Pages from the page management service are narrowed to one id when the
 * request gives one, then kept only where the permissions service grants page view rights. Queue
 * types of those pages are filtered by their own view permission, open queues of non-deleted types
 * are read from the indexing read context, and each queue is checked again before being attached
 * to every page that lists its type.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Castle.Core.Internal;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.WebAPI.Indexing.Commands;
using QueueStatus = PriraTor.WebApps.Indexing.ReadModel.QueueStatus;
using ItemStatus = PriraTor.WebApps.Indexing.ReadModel.ItemStatus;
using WelroMex.API.Pages.Indexing.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;
// ReSharper disable StringLiteralTypo

namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    internal class GetIndexingPagesRequestHandler
        : IRequestHandler<GetIndexingPagesRequest, IndexingPageModel[]>
    {
        private readonly IPermissionsService _authz;
        private readonly IndexingReadContext _context;
        private readonly IPageManagementService _pageRepository;
        private readonly IPrincipal _user;
        private readonly IMediator _mediator;

        public GetIndexingPagesRequestHandler(IPermissionsService authz, IndexingReadContext context,
            IPageManagementService pageRepository, IPrincipal user, IMediator mediator)
        {
            _authz = authz;
            _context = context;
            _pageRepository = pageRepository;
            _user = user;
            _mediator = mediator;
        }

        public async Task<IndexingPageModel[]> Handle(GetIndexingPagesRequest request, CancellationToken cancellationToken)
        {
            // Only pages implementing IIndexingPage take part; other page kinds are dropped here.
            var pagesResult = _pageRepository.GetPages().OfType<IIndexingPage>();

            if (!request.PageId.IsNullOrEmpty())
            {
                pagesResult = pagesResult.Where(p => p.Id == request.PageId);
            }

            // Deferred: this permission check runs per page only when the sequence is materialized
            // below.
            pagesResult = pagesResult.Where(p => _authz.Authorize(_user,
                IndexingResource.ForPage(p.Id), "http://webapps.prirator.com/authorization/operations/indexing/page#view"));
            
            
            // Materializing once keeps the page permission checks from running again on each later
            // enumeration.
            var indexingPages = pagesResult as IIndexingPage[] ?? pagesResult.ToArray();
            // A queue type shared by two pages appears twice in this list; the lookup below takes
            // the first match.
            var types = indexingPages.SelectMany(page => page.QueueTypes).Where(t => 
                _authz.Authorize(_user, IndexingResource.ForQueueType(t.Id), "http://webapps.prirator.com/authorization/operations/indexing/queueType#view")).ToList();

            // Deleted types stay in types for lookup but contribute no ids, so their queues are
            // never loaded.
            var typeIds = types.Where(t => !t.Deleted).Select(t => t.Id).ToList();
            // This filter runs in the database; closed queues are excluded.
            var queuesResult = await _context.Queues.Where(dto => 
                 typeIds.Contains(dto.TypeId) && dto.Status != QueueStatus.Closed
            ).ToListAsync(cancellationToken);

            var queues = queuesResult.Where(dto => _authz.Authorize(_user,
                IndexingResource.ForQueue(dto.Id),
                "http://webapps.prirator.com/authorization/operations/indexing/queue#view")).ToList();



            // A queue whose type belongs to several pages is listed under each of them.
            return indexingPages.Select(page => new IndexingPageModel
            {
                Id = page.Id.ToString(),
                Name = page.Name,
                Queues = queues.Where(dto => page.QueueTypes.Any(t => t.Id == dto.TypeId)).Select(dto =>
                {
                    // First cannot fail here, because every loaded queue has a type id taken from
                    // types.
                    var type = types.First(t => t.Id == dto.TypeId);
                    // Count issues a separate query per queue, counting items in any status other
                    // than Completed.
                    return new IndexingQueueModel
                    {
                        Id = dto.Id,
                        Name = dto.Name,
                        Type = new QueueTypeModel
                        {
                            Id = type.Id,
                            Name = type.Name,
                            Type = type.ResolveType(),
                            Default = type.Default
                        },
                        Count = _context.Entry(dto).Collection(d => d.Items).Query()
                            .Count(itemDto => itemDto.Status != ItemStatus.Completed)
                    };    
                }).ToArray()
            }).ToArray();
        }

        
        /// <summary>
        /// Sends the queue creation command only for an authenticated principal.
        /// </summary>
        private async Task ensureQueuesCreated()
        {
            // Create authenticated user queues
            if (_user.Identity.IsAuthenticated)
            {
                await _mediator.Send(new CreateQueuesForUserCommand(_user));
            }
        }
    }
}
