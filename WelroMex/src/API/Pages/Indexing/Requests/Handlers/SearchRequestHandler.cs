/*
 * Searches active items by file name across every open queue the injected user may see. Handle
 * narrows from pages to queue types to queues, filtering each step through the permission service.
 * For each queue it keeps the matching items and builds one SearchResult per item, bundling the
 * item, its queue and its page. When a page's list thumbnail size is not None, the queue's files
 * are fetched from storage in one call and used to pick a preview or MIME-type thumbnail.
 * Otherwise each item gets a MIME thumbnail derived from its file name.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Common.Infrastructure;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Metadata.Serialization.Mapping;
using PriraTor.WebApps.SDK.Core;
using PriraTor.WebApps.SDK.FileManagement.Bundle;
using WelroMex.API.Pages.Indexing.Models;
using WelroMex.API.Shared.Files.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;
using QueueStatus = PriraTor.WebApps.Indexing.ReadModel.QueueStatus;
using ItemStatus = PriraTor.WebApps.Indexing.ReadModel.ItemStatus;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Mvc;


namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    class SearchRequestHandler : IRequestHandler<SearchRequest, List<SearchResult>>
    {
        private readonly Serilog.ILogger _logger = Log.ForContext<SearchRequestHandler>();

        private IPageManagementService _pageManagement;
        private readonly IndexingReadContext _readModel;
        private readonly IPermissionsService _permissionService;
        private IFileStorageRepository _fileManagement;
        private readonly IFileStorageRepository _fileService;


        private UrlHelper _urlHelper;
        private IPrincipal _user;

        /// <summary>
        /// Built once per handler instance by createMapper, with the metadata, thumbnail and
        /// indexing list profiles.
        /// </summary>
        private readonly IMapper _mapper = createMapper();

        private static IMapper createMapper()
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MetadataProfile>();
                cfg.AddProfile<ThumbnailProfile>();
                cfg.AddProfile<IndexingListProfile>();
            });

            return config.CreateMapper();
        }

        public SearchRequestHandler(IPageManagementService pageManagement, IndexingReadContext readModel, 
            IPermissionsService permissionService, IFileStorageRepository fileManagement, IFileStorageRepository fileService, UrlHelper urlHelper, IPrincipal user)
        {
            _pageManagement = pageManagement;
            _readModel = readModel;
            _permissionService = permissionService;
            _fileManagement = fileManagement;
            _urlHelper = urlHelper;
            _user = user;
            _fileService = fileService;
        }

        public async Task<List<SearchResult>> Handle(SearchRequest message, CancellationToken cancellationToken)
        {
            // Matching is case-insensitive because both the term and each file name are lowered
            // with the invariant culture; for example, the term "Inv" becomes "inv" and matches
            // "Invoice.PDF".
            var termLowered = message.Term.ToLowerInvariant();

            // Only pages that implement IIndexingPage and that the user can View are kept; their
            // queue types are then filtered by QueueType View permission.
            var pages = _pageManagement.GetPages()
                .OfType<IIndexingPage>()
                .Where(p => _permissionService.Authorize(_user, IndexingResource.ForPage(p.Id), IndexingOperations.Page.View))
                .ToArray();

            var types = pages.SelectMany(page => page.QueueTypes)
                .Where(t => _permissionService.Authorize(_user, IndexingResource.ForQueueType(t.Id), IndexingOperations.QueueType.View))
                .ToList();

            // ToList loads every queue with its items and files before filtering, so the type,
            // status and permission filters run in memory. A queue is kept only if its type is
            // visible and not deleted and the queue itself is not Closed.
            var queues = _readModel.Queues
                .Include(dto => dto.Items).ThenInclude(dto => dto.File)
                .ToList()
                .Where(dto => types.Any(t => t.Id == dto.TypeId && !t.Deleted) && dto.Status != QueueStatus.Closed)
                .Where(dto => _permissionService.Authorize(_user, IndexingResource.ForQueue(dto.Id), IndexingOperations.Queue.View))
                .ToList();

            var results = new List<SearchResult>();

            foreach (var queue in queues)
            {
                // Only Active items whose file name contains the term are kept, and ToList copies
                // them so they survive the Clear below.
                var items = queue.Items.Where(i => i.File.Name.ToLowerInvariant().Contains(termLowered) && i.Status == ItemStatus.Active).ToList();

                // Empties the loaded queue's item collection; the matching items are already held
                // in the separate items list.
                queue.Items.Clear();

                // A match always exists, because the queue passed the filter only by having a
                // TypeId equal to a type taken from one of these pages.
                var riaPage = pages.FirstOrDefault(page => page.QueueTypes.Any(t => t.Id == queue.TypeId));

                List<IFile> fileList = new List<IFile>();

                // With ThumbnailSize None the list stays empty, and every item falls back to a
                // name-based MIME thumbnail.
                if (riaPage.Display.List.Content.ThumbnailSize != ThumbnailSize.None)
                {
                    // One batch request fetches all matching files in this queue, with every
                    // detail inclusion.
                    fileList = (await _fileManagement.Get(items.Select(i => i.File.Id).ToArray(),
                        FileDetailInclusions.All, cancellationToken)).ToList();
                }
                

                // Each item yields its own SearchResult with freshly built queue and page results,
                // so a queue with three matches produces three results that repeat the same queue
                // and page.
                results.AddRange(items.Select(item=>new SearchResult(getItemModel(item, riaPage, fileList), getQueueResult(queue, riaPage), getPageResult(riaPage))));

            }
            return results;

        }

        /// <summary>
        /// Type comes from the first of the page's queue types whose Id equals the queue's TypeId.
        /// </summary>
        private RIAQueueResult getQueueResult(QueueDto queue, IIndexingPage page)
        {

            var resultQueue = new RIAQueueResult
            {
                Id = queue.Id.ToString(),
                Name = queue.ResolveName(page.QueueTypes),
                Type = page.QueueTypes.FirstOrDefault(qt => qt.Id == queue.TypeId).ResolveType()
            };
            return resultQueue;

        }

        private RIAPageResult getPageResult(IIndexingPage page)
        {

            var resultPage = new RIAPageResult()
            {
                Id = page.Id,
                Name = page.Name
            };
            return resultPage;

        }

        private RIAItemResult getItemModel(ItemDto item, IIndexingPage page, List<IFile> fileList)
        {
            var itemResult = new RIAItemResult
            {
                Created = item.Added,
                Id = item.Id.ToString(),
                Name = item.File.Name,
                Size = item.File.Size,
            };

            // The list is empty when thumbnails are off or nothing was fetched. If the list is
            // non-empty but lacks this item's file, the item also falls back to the name-based
            // MIME thumbnail.
            if (fileList.Any())
            {
                var file = fileList.FirstOrDefault(f => f.Id == item.File.Id);
                itemResult.Thumbnail = file != null
                    ? getThumbnail(item.Id, file)
                    : new MimeThumbnail(WelroMex.Shared.Thumbnail.MimeThumbnail.FromFilename(item.File.Name));
            }
            else
            {
                itemResult.Thumbnail = new MimeThumbnail(WelroMex.Shared.Thumbnail.MimeThumbnail.FromFilename(item.File.Name));
            }
            return itemResult;

        }

        /// <summary>
        /// A preview thumbnail is used only when the file has an artefact of the thumbnail type,
        /// and even then it carries a MIME thumbnail as its fallback.
        /// </summary>
        private Thumbnail getThumbnail(Guid itemId, IFile file)
        {
            return hasThumbnail(file)
                ? getPreviewThumbnail(itemId, file)
                : getMimeThumbnail(file);
        }

        private static PreviewThumbnail getPreviewThumbnail(Guid itemId, IFile file)
        {
            return new PreviewThumbnail(itemId)
            {
                Fallback = getMimeThumbnail(file)
            };
        }
        private static bool hasThumbnail(IFile file) { return file.Artefacts.Any(artefact => artefact.Info.Type == FileManagementTds.Constants.ArtefactTypes.Thumbnail); }
        /// <summary>
        /// Maps a size to a one-letter code, for example Medium to "m"; None or any other value
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private string getPreviewSize(ThumbnailSize thumbnailSize)
        {
            switch (thumbnailSize)
            {
                case ThumbnailSize.Small: return "s";
                case ThumbnailSize.Medium: return "m";
                case ThumbnailSize.Large: return "l";
                default: throw new ArgumentOutOfRangeException(nameof(thumbnailSize), thumbnailSize, null);
            }
        }

        private static Thumbnail getMimeThumbnail(IFile file)
        {
            // A file whose subject does not exist gets the generic octet-stream MIME thumbnail
            // instead of one derived from its name.
            if (!file.Subject.Exists)
                return new MimeThumbnail(WelroMex.Shared.Thumbnail.MimeThumbnail.FromType("application/octet-stream"));

            return new MimeThumbnail(WelroMex.Shared.Thumbnail.MimeThumbnail.FromFilename(file.Subject?.Name));
        }
    }

}
