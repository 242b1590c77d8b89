using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using static WelroMex.Application.Pages.Indexing.Commands.MoveItem;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace WelroMex.MVC.Pages.Indexing.Requests.Handlers
{
    /// <summary>
    /// Resolves a move request into the URL of the item's detail page in the queue it lands in
    /// after the move.
    /// </summary>
    internal class MoveItemRequestHandler : IRequestHandler<MoveItemRequest, string>
    {
        private readonly UrlHelper _urlHelper;
        private readonly IndexingReadContext _readModel;
        private readonly IPageManagementService _pageManagement;
        private readonly IMediator _mediator;

        public MoveItemRequestHandler(UrlHelper urlHelper,
                                      IndexingReadContext readModel,
                                      IPageManagementService pageManagement,
                                      IMediator mediator)
        {
            _urlHelper = urlHelper;
            _readModel = readModel;
            _pageManagement = pageManagement;
            _mediator = mediator;
        }

        public async Task<string> Handle(MoveItemRequest message, CancellationToken cancellationToken)
        {
            // if no source queue id parameter is passed from the couch, we need to find the origin queue of 
            // this item before moving it, so that the user can be redirected.
            if (!message.SourceQueueId.HasValue)
            {
                // Looked up before the move is sent, because afterwards the item's queue is
                // already the destination and the origin would be lost.
                var queueId =
                    await _readModel.Items
                                  .Where(i => i.Id == message.ItemId)
                                  .Select(i => new { queueId = i.Queue.Id })
                                  .FirstOrDefaultAsync(cancellationToken);

                // If no item matches the id, FirstOrDefaultAsync yields null and this dereference
                // throws.
                message.SourceQueueId = queueId.queueId;
            }

            await _mediator.Send(
                new Command(message.ItemId.ToString(), message.Collection, message.User),
                cancellationToken);

            // get the item after the move happens so we know where to redirect
            var item = await _readModel.Items.FindAsync(new object[] { message.ItemId }, cancellationToken);

            // FindAsync does not load navigation properties, so Queue must be loaded explicitly
            // before its TypeId and Id are read.
            await _readModel.Entry(item)
                .Reference(i => i.Queue)
                .LoadAsync(cancellationToken);

            // First throws if no indexing page serves the new queue's type, so every queue type
            // needs a page.
            var page = _pageManagement.GetPages()
                .OfType<IIndexingPage>()
                .First(p => p.QueueTypes.Any(t => t.Id == item.Queue.TypeId));

            if (item == null)
                throw new InvalidOperationException();

            return _urlHelper.Action("Detail", "RIA", new
            {
                pageId = page.Id,
                queueId = item.Queue.Id,
                itemId = item.Id,
                sourceQueueId = message.SourceQueueId
            });
        }
    }
}
