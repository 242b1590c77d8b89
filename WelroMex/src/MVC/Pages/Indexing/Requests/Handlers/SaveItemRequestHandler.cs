/*
 * Saves the indexing form posted for one item and works out the URL the browser should go to next.
 * Handle loads the item from the read model with its file and queue, then finds the indexing page
 * whose queue types include that queue's type. It merges metadata parsed from the page's enabled
 * fields, plus four fixed route and reject keys, into the stored file and commits the file store.
 * It then builds either a Detail URL for the next pending item or a List URL for the queue, using
 * the source queue instead when the request names one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Autofac.Integration.WebApi;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using WelroMex.MVC.Forms.Fields.Translators;
using WelroMex.Shared.Fields.Results;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace WelroMex.MVC.Pages.Indexing.Requests.Handlers
{
    using System.Web.Mvc;
    using PriraTor.WebApps.Administration.Pages;

    internal class SaveItemRequestHandler : IRequestHandler<SaveItemRequest, string>
    {
        private readonly UrlHelper _urlHelper;
        private readonly IndexingReadContext _readModel;
        private readonly IPageManagementService _pageManagement;
        private readonly IMediator _mediator;
        private readonly IFileStorageRepository _fileRepository;
        private readonly IPageManagementService _management;
        private readonly MvcFormFieldCollectionProxy.Factory _mvcFormFieldCollectionProxy;
        private readonly IFieldResultConverter _resultConverter;

        public SaveItemRequestHandler(
            UrlHelper urlHelper,
            IndexingReadContext readModel,
            IPageManagementService pageManagement,
            IMediator mediator,
            IFileStorageRepository fileRepository,
            IPageManagementService management,
            MvcFormFieldCollectionProxy.Factory mvcFormFieldCollectionProxy,
            IFieldResultConverter resultConverter)
        {
            _urlHelper = urlHelper;
            _readModel = readModel;
            _pageManagement = pageManagement;
            _mediator = mediator;
            _fileRepository = fileRepository;
            _management = management;
            _mvcFormFieldCollectionProxy = mvcFormFieldCollectionProxy;
            _resultConverter = resultConverter;
        }

        public async Task<string> Handle(SaveItemRequest message, CancellationToken cancellationToken)
        {
            // FirstAsync throws if no item has this id.
            var item = await _readModel.Items.Include(i => i.File).FirstAsync(i => i.Id == message.ItemId);
            // The Include above only brings in File, so Queue is loaded explicitly because its
            // TypeId is needed for the page lookup.
            await _readModel.Entry(item).Reference(i => i.Queue).LoadAsync(cancellationToken);
            // First throws if no indexing page serves this queue type.
            var page = _pageManagement.GetPages().OfType<IIndexingPage>().First(p => p.QueueTypes.Any(t => t.Id == item.Queue.TypeId));
            // updateFile reads item.File.Id, so an item without a file cannot be saved.
            if (item.File == null) throw new InvalidOperationException();

            await updateFile(message.Collection, cancellationToken, item);
            
            return await redirectToNextItemOrItemList(item, page.Id, item.Queue.Id.ToString(), message, cancellationToken);
        }

        private async Task<IFile> updateFile(NameValueCollection formCollection, CancellationToken ct, ItemDto item)
        {
            // The read model DTO only supplies the id; the writable file comes from the file
            // store.
            var file = _fileRepository.Get(item.File.Id);

            var metadata = file.Metadata;
            var newMetadata = await getMetadata(formCollection, item, ct);
            // Merging into the file's existing collection keeps any stored keys the form does not
            // post; how clashing keys are settled is up to Merge.
            metadata.Merge(newMetadata);
            
            await _fileRepository.Commit();
            return file;
        }

        private async Task<IMetadataCollection> getMetadata(NameValueCollection messageFormCollection, ItemDto item, CancellationToken ct)
        {
            // Repeats Handle's page lookup, and drops disabled fields so they are never parsed
            // from the form.
            var fields = _management.GetPages().OfType<IIndexingPage>().First(p => p.QueueTypes.Any(t => t.Id == item.Queue.TypeId)).Fields.Where(f => !f.Disabled);
            var mvcFormFieldCollection = _mvcFormFieldCollectionProxy(messageFormCollection, fields);
            var metadata = await _resultConverter.ParseFieldResults(mvcFormFieldCollection, fields, ct);
            // Keys outside the configured fields are appended after the field results are
            // converted.
            legacyMetadata(messageFormCollection, metadata);
            return metadata;
        }

        private static void legacyMetadata(NameValueCollection messageFormCollection, IMetadataCollection metadata)
        {
            // Each value comes straight from the named form key; a key missing from the form gives
            // null from NameValueCollection.
            metadata.Add(new SingleMetadataItem("route.comments") { Value = messageFormCollection["routeComments"] });
            metadata.Add(new SingleMetadataItem("route.targetQueue") { Value = messageFormCollection["routeTargetQueue"] });
            metadata.Add(new SingleMetadataItem("reject.comments") { Value = messageFormCollection["rejectComments"] });
            metadata.Add(new SingleMetadataItem("moveFileField") { Value = messageFormCollection["moveFileField"] });
        }

        private async Task<string> redirectToNextItemOrItemList(ItemDto item, string pageId, string queueId, SaveItemRequest message, CancellationToken cancellationToken)
        {
            var targetPageId = pageId;
            var targetQueueId = queueId;
            var userId = message.User.Identity.Name;

            // When a source queue is named, navigation returns to that queue and to the page
            // serving its type instead of the item's current queue.
            if (message.SourceQueueId != null)
            {
                var sourceQueue = await _readModel.Queues.Where(q => q.Id == message.SourceQueueId).FirstOrDefaultAsync(cancellationToken);
                targetPageId = _pageManagement.GetPages().OfType<IIndexingPage>().First(p => p.QueueTypes.Any(t => t.Id == sourceQueue.TypeId)).Id;
                targetQueueId = sourceQueue.Id.ToString();
            }

            // The page whose auto-open settings apply is the target page, which may differ from
            // the item's own page.
            var page = _pageManagement.GetPages().GetPage<IIndexingPage>(targetPageId);

            // Look for the next item if auto open is enabled
            if (page.Display.Process.AutoOpenType != AutoOpenType.None)
            {
                // Find any item in the source queue type that is pending
                IQueryable<ItemDto> items = from queue in _readModel.Queues.AsNoTracking().Include(dto => dto.Items).ThenInclude(dto => dto.File)
                                            from i in queue.Items
                                            where queue.Id == new Guid(targetQueueId)
                                                && i.Status == ItemStatus.Active && (i.Claimed == null || i.Claimed.UserId == userId)
                                            select i;

                // A null nextItem at the end means falling back to the queue list.
                ItemDto nextItem = null;
                var nextItemIndex = -1;
                switch (page.Display.Process.AutoOpenType)
                {
                    case AutoOpenType.AddedDateTime:
                        var itemsByAdded = (page.Display.Process.AutoOpenOrder == AutoOpenOrder.Ascending ? items.OrderBy(dto => dto.Added) : items.OrderByDescending(dto => dto.Added)).ToList();
                        // Steps one past the saved item's position in the sorted list; with items
                        // A, B, C and the saved item B at index 1, the index becomes 2 and C is
                        // chosen. First throws if the saved item is not among the Active items
                        // unclaimed or claimed by this user.
                        nextItemIndex = itemsByAdded.IndexOf(itemsByAdded.First(i => i.Id == item.Id)) + 1;
                        // The bound is the query's count minus one, so when the saved item is last
                        // (C above gives index 3 against a bound of 2) nextItem stays null.
                        if (nextItemIndex != -1 && nextItemIndex <= items.ToArray().Length - 1)
                        {
                            nextItem = itemsByAdded[nextItemIndex];
                        }
                        break;
                    case AutoOpenType.FileSize:
                        // Same stepping as the date case, ordered by the file's size.
                        var itemsBySize = (page.Display.Process.AutoOpenOrder == AutoOpenOrder.Ascending ? items.OrderBy(dto => dto.File.Size) : items.OrderByDescending(dto => dto.File.Size)).ToList();
                        nextItemIndex = itemsBySize.IndexOf(itemsBySize.First(i => i.Id == item.Id)) + 1;
                        if (nextItemIndex != -1 && nextItemIndex <= items.ToArray().Length - 1)
                        {
                            nextItem = itemsBySize[nextItemIndex];
                        }
                        break;
                    case AutoOpenType.Filename:
                        // Same stepping again, ordered by the file's name.
                        var itemsByName = (page.Display.Process.AutoOpenOrder == AutoOpenOrder.Ascending ? items.OrderBy(dto => dto.File.Name) : items.OrderByDescending(dto => dto.File.Name)).ToList();
                        nextItemIndex = itemsByName.IndexOf(itemsByName.First(i => i.Id == item.Id)) + 1;
                        if (nextItemIndex != -1 && nextItemIndex <= items.ToArray().Length - 1)
                        {
                            nextItem = itemsByName[nextItemIndex];
                        }
                        break;
                }



                // With auto open set to None, or no later item in the chosen order, the user lands
                // on the queue list instead.
                if (nextItem != null)
                {
                    // The "D" format writes the id as 32 hex digits separated by hyphens.
                    return _urlHelper.Action("Detail", "RIA", new { pageId = targetPageId, queueId = targetQueueId, itemId = nextItem.Id.ToString("D") });
                }
            }
            // The request's Filter is passed through so the list reopens with the same filter.
            return _urlHelper.Action("List", "RIA", new { pageId = targetPageId, queueId = targetQueueId, filter = message.Filter });
        }
    }
}
