/*
 * Works out where to send a user after an item is processed. The Handler first checks that the
 * page exists and that the user may view it. It then settles the destination page and queue,
 * moving to whichever page holds the source queue's type when a source queue is given. If that
 * page auto-opens items, it fetches the queue's items through the mediator, keeps those the user
 * can take and picks the first by the configured key and order. The result is a detail URL for
 * that item, or the queue's list URL when auto-open is off or no item qualifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Util;
using WelroMex.API.Pages.Indexing.Requests;
using WelroMex.MVC;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace WelroMex.Pages.RIA.Queries
{
    public class ProcessCompleted
    {
        public class Request : MvcRequest<string>
        {
            public Request(string pageId, System.Security.Principal.IPrincipal user, string sourceQueueId = null, string filter = null) : base(user)
            {
                // A null page id throws at construction, before any handler runs.
                PageId = pageId ?? throw new ArgumentNullException(nameof(pageId));
                SourceQueueId = sourceQueueId;
                Filter = filter;
            }

            public string PageId { get; }
            public string SourceQueueId { get; }
            /// <summary>
            /// The constructor does not set QueueId, so callers set it, and it is used as the
            /// destination only when no source queue is given.
            /// </summary>
            public string QueueId { get; set; }
            public string Filter { get; set; }
        }

        internal class Handler : IRequestHandler<Request, string>
        {
            readonly UrlHelper _urlHelper;
            readonly IPageManagementService _pageManagement;
            readonly IPermissionsService _permissions;
            readonly IndexingReadContext _readModel;
            readonly IMediator _mediator;

            public Handler(UrlHelper urlHelper, IPageManagementService pageManagement, IPermissionsService permissions, IndexingReadContext readModel, IMediator mediator)
            {
                _mediator = mediator;
                _urlHelper = urlHelper;
                _pageManagement = pageManagement;
                _permissions = permissions;
                _readModel = readModel;
            }

            public async Task<string> Handle(Request message, CancellationToken cancellationToken)
            {
                // The guard runs first, so a missing or forbidden page throws before any queue
                // data is read.
                await guard(message);
                return await redirectToNextItemOrItemList(message, cancellationToken);
            }

            private async Task guard(Request request)
            {
                var page = _pageManagement.GetPages().GetPage<IIndexingPage>(request.PageId);

                if (page == null)
                {
                    throw new InvalidOperationException("Cannot find page");
                }

                // Both failures throw the same message, so a caller cannot tell a missing page
                // from a denied one.
                if (!_permissions.Authorize(request.User, IndexingResource.ForPage(page.Id), "http://webapps.prirator.com/authorization/operations/indexing/page#view"))
                {
                    throw new InvalidOperationException("Cannot find page");
                }
            }

            private async Task<string> redirectToNextItemOrItemList(Request message, CancellationToken cancellationToken)
            {
                var destPageId = message.PageId;
                var destQueueId = message.QueueId;

                // This user id lets items claimed by the current user stay eligible below.
                var destUserId = IdentityHelper.GetUserId(message.User);

                if (!string.IsNullOrEmpty(message.SourceQueueId))
                {
                    // A malformed id string makes the Guid constructor throw a FormatException.
                    var sourceQueueId = new Guid(message.SourceQueueId);

                    // find queue type for source queue
                    var destQueue = await _readModel.Queues.Where(q => q.Id == sourceQueueId).FirstOrDefaultAsync(cancellationToken);

                    // find destination queue within a page that matches the same queue type.

                    var destPage = _pageManagement.GetPages().OfType<IIndexingPage>().First(p => p.QueueTypes.Any(t => t.Id == destQueue.TypeId));
                    // The destination becomes the first indexing page whose queue types include
                    // the source queue's type, and that queue's id. A missing queue leaves
                    // destQueue null, so reading TypeId throws, and First throws when no page
                    // lists the type.
                    destPageId = destPage.Id;
                    destQueueId = destQueue.Id.ToString();
                }

                var page = _pageManagement.GetPages().GetPage<IIndexingPage>(destPageId);

                if (page.Display.Process.AutoOpenType != AutoOpenType.None)
                {
                    // This needs a valid Guid string, and a null destQueueId makes the constructor
                    // throw.
                    var destQueueGuid = new Guid(destQueueId);
                    // The request's filter is passed on, so the auto-opened item comes from the
                    // same filtered set the list would show.
                    var response = await _mediator.Send(new GetItemsInQueueRequest(destQueueGuid, new GetItemsInQueueRequestParameters(){ Filter = message.Filter }), cancellationToken);

                    // An item is eligible only when it is active, has no processing or
                    // pre-processing processors, and is either unclaimed or claimed by this user.
                    // An item claimed by someone else is skipped.
                    var items = response.Items
                        .Where(dto => dto.Status == WelroMex.API.Pages.Indexing.Models.ItemStatus.Active &&
                                      dto.Processing.Processors.Any() == false &&
                                      dto.PreProcessing.Processors.Any() == false &&
                                      (dto.Claim == null || dto.Claim.User == destUserId));

                    WelroMex.API.Pages.Indexing.Models.ItemDetail autoItem = null;

                    // Any auto-open type without a case here leaves autoItem null and falls
                    // through to the list URL.
                    switch (page.Display.Process.AutoOpenType)
                    {
                        case AutoOpenType.DateTimeAdded:
                            // Lowest sorts ascending, so the earliest added item is picked, and
                            // any other order picks the latest.
                            autoItem = (page.Display.Process.AutoOpenOrder == AutoOpenOrder.Lowest ? items.OrderBy(dto => dto.Added) : items.OrderByDescending(dto => dto.Added))
                                .FirstOrDefault();
                            break;
                        case AutoOpenType.FileSize:
                            // For example, with sizes 200 and 500, Lowest opens the 200 item and
                            // the other order opens the 500 item.
                            autoItem = (page.Display.Process.AutoOpenOrder == AutoOpenOrder.Lowest ? items.OrderBy(dto => dto.File.Size) : items.OrderByDescending(dto => dto.File.Size))
                                .FirstOrDefault();
                            break;
                        case AutoOpenType.Filename:
                            // Names are ordered with the default string comparer.
                            autoItem = (page.Display.Process.AutoOpenOrder == AutoOpenOrder.Lowest ? items.OrderBy(dto => dto.File.Name) : items.OrderByDescending(dto => dto.File.Name))
                                .FirstOrDefault();
                            break;
                    }

                    // With no eligible item, control drops to the list URL.
                    if (autoItem != null)
                    {
                        // The "D" format writes the item id as hyphenated hex digits.
                        return _urlHelper.Action("Detail", "RIA", new {pageId = destPageId, queueId = destQueueId, itemId = autoItem.Id.ToString("D"), filter = message.Filter});
                    }
                }

                // The list URL keeps the destination page, queue and filter.
                return _urlHelper.Action("List", "RIA", new {pageId = destPageId, queueId = destQueueId ?? null, filter = message.Filter ?? null});
            }
        }
    }
}
