/*
 * Lists the open queues an item can be routed to on a target page, as IndexingQueueModel objects.
 * The handler first works out the target page from the route configuration of the page that owns
 * the item's current queue type. It then reads the item's current queue id and loads the queues
 * whose type belongs to the target page's non-deleted queue types. The open queues other than the
 * item's own are mapped, each carrying the queue type definition looked up by id across all
 * indexing pages. The item is read twice from the read context, once in each helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.API.Pages.Indexing.Models;
using WelroMex.API.Util.Validation;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using QueueStatus = PriraTor.WebApps.Indexing.ReadModel.QueueStatus;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public static class GetRouteQueues
    {
        public class Request : IRequest<IndexingQueueModel[]>
        {
            public string ItemId { get; }

            /// <summary>
            /// PageId is optional: when it is null the route dialog's default page is used,
            /// otherwise the dialog must allow the user to pick a page.
            /// </summary>
            public string PageId { get; }

            public Request(string itemId, string pageId)
            {
                ItemId = itemId;
                PageId = pageId;
            }
        }

        public class Validator : AbstractValidator<Request>
        {
            public Validator()
            {
                // Only ItemId is validated, and both helpers parse it with new Guid.
                RuleFor(request => request.ItemId).Guid();
            }

            public class Handler : IRequestHandler<Request, IndexingQueueModel[]>
            {
                private readonly IndexingReadContext _read;

                private readonly IPageManagementService _pageManagement;

                public Handler(IndexingReadContext read, IPageManagementService pageManagement)
                {
                    _read = read;
                    _pageManagement = pageManagement;
                }

                public async Task<IndexingQueueModel[]> Handle(Request request, CancellationToken cancellationToken)
                {
                    // The target page id comes from targetPage, which has already thrown if the
                    // route configuration or a user-chosen page is missing.
                    var pages = _pageManagement.GetPages();

                    // target page
                    var page = pages.GetPage<IIndexingPage>(await targetPage(request, cancellationToken));

                    var queue = await currentQueue(request, cancellationToken);

                    var types = page.QueueTypes.Where(t => !t.Deleted).ToList();

                    // The type id list is taken from the in-memory list inside the query, so only
                    // queues of the target page's types are loaded. The remaining filters then run
                    // in memory.
                    var queues = _read.Queues.Where(q => types.Select(t => t.Id).Contains(q.TypeId))
                        .ToList();

                    queues = queues.Where(q => q.Status == QueueStatus.Open).ToList();
                    // Example: with target types A and B, the queues q1 (A, open), q2 (B, closed)
                    // and q3 (A, open, holding the item) reduce to q1 alone.
                    queues = queues.Where(q => q.Id != queue).ToList();

                    return createMapper().Map<IndexingQueueModel[]>(queues);
                }

                /// <summary>
                /// Returns the id of the queue that currently holds the item, which Handle excludes
                /// from the routing choices.
                /// </summary>
                private async Task<Guid> currentQueue(Request request, CancellationToken ct)
                {
                    var itemId = new Guid(request.ItemId);
                    return await _read.Items.Where(dto => dto.Id == itemId).Select(dto => dto.Queue.Id)
                        .FirstOrDefaultAsync(ct);
                }

                private async Task<string> targetPage(Request request, CancellationToken ct)
                {
                    var itemId = new Guid(request.ItemId);

                    // Get current page
                    var currentType = await _read.Items.Where(dto => dto.Id == itemId)
                        .Select(dto => dto.Queue.TypeId).FirstOrDefaultAsync(ct);

                    var currentPage = _pageManagement.GetPages().OfType<IIndexingPage>()
                        .FirstOrDefault(p => p.QueueTypes.Any(t => t.Id == currentType));

                    if (currentPage == null)
                        throw new InvalidOperationException(
                            "Item has no queue, or queue type that locates to a page");

                    // Get route action
                    var action = currentPage.Actions.FirstOrDefault(a => a.Id == "route");
                    if (action == null)
                        throw new InvalidOperationException("Route action not configured for this page");

                    // Get route frontend
                    var frontend = action.Frontends.OfType<QueueSelectionDialog>().FirstOrDefault();
                    if (frontend == null)
                        throw new InvalidOperationException();

                    // Determine target page
                    if (request.PageId == null)
                        return frontend.DefaultPage;
                    // A user-chosen page is honoured only when the dialog allows it; otherwise the
                    // request fails rather than falling back to the default page.
                    if (!frontend.UserSelectablePage)
                        throw new InvalidOperationException("User selectable route page not possible");

                    var targetPage = _pageManagement.GetPages().GetPage<IIndexingPage>(request.PageId);
                    if (targetPage == null)
                        throw new InvalidOperationException("Target page does not exist");

                    return targetPage.Id;
                }

                public IMapper createMapper()
                {
                    return new MapperConfiguration(cfg =>
                    {
                        // Each queue's Type is filled with the IQueueType found by getType, and
                        // the second map turns that into a QueueTypeModel.
                        cfg.CreateMap<QueueDto, IndexingQueueModel>()
                            .ForMember(model => model.Type,
                                expression => expression.MapFrom(dto => getType(dto.TypeId)));
                        cfg.CreateMap<IQueueType, QueueTypeModel>()
                            .ForMember(model => model.Type, expression => expression.MapFrom(type => getTypeName(type)));
                    }).CreateMapper();
                }

                private string getTypeName(IQueueType type)
                {
                    // Queue type kinds other than personal and shared get a null type name.
                    return type is PersonalQueueType ? "personal" :
                        type is SharedQueueType ? "shared" : null;
                }

                private IQueueType getType(Guid typeId)
                {
                    return _pageManagement.GetPages().OfType<IIndexingPage>().SelectMany(page => page.QueueTypes)
                        .FirstOrDefault(type => type.Id == typeId);
                }
            }
        }
    }
}
