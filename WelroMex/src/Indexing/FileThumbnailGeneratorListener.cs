/*
 * Reacts to an item being enqueued by deciding whether its file needs a thumbnail. Consume polls
 * the read model until the item row appears, loaded together with its file and queue.
 * issueIfRequired then finds the indexing page that serves the item's queue type and asks the
 * thumbnail dispatcher to enqueue the file. It skips this when that page's list view asks for no
 * content thumbnail and its detail view does not show thumbnails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.FileManagement.ThumbnailGenerator;
using PriraTor.WebApps.Indexing.Domain.Item.Events;
using PriraTor.WebApps.Indexing.ReadModel;
using MassTransit;
using Microsoft.EntityFrameworkCore;
using Serilog;
using WelroMex.Util.Polly;
using Polly;

namespace WelroMex.Indexing
{
    internal class FileThumbnailGeneratorListener : IConsumer<Enqueued>
    {
        private readonly ILogger _logger = Log.ForContext<FileThumbnailGeneratorListener>();
        private readonly IndexingReadContext _readModel;
        private readonly ThumbnailDispatcher _thumbnailDispatcher;
        private readonly IPageManagementService _pageManagement;

        public FileThumbnailGeneratorListener(
            IndexingReadContext readModel,
            ThumbnailDispatcher thumbnailDispatcher,
            IPageManagementService pageManagement)
        {
            _readModel = readModel;
            _thumbnailDispatcher = thumbnailDispatcher;
            _pageManagement = pageManagement;
        }

        public async Task Consume(ConsumeContext<Enqueued> context)
        {
            var itemId = context.Message.AggregateId;
            var ct = context.CancellationToken;
            // The item is read through polling because the read model can still be missing the row
            // when the Enqueued event arrives. While the query returns null it is retried every
            // second, for up to 30 seconds, and each retry is logged with its attempt number.
            var item = await PollyHelpers.PollWithTimeout(
                token => _readModel.Set<ItemDto>()
                    .Include(dto => dto.File)
                    .Include(dto => dto.Queue)
                    .AsNoTracking()
                    .FirstOrDefaultAsync(i => i.Id == itemId, token),
                dto => dto == null,
                TimeSpan.FromSeconds(30),
                _ => TimeSpan.FromSeconds(1),
                ct,
                (result, i, delay) => { _logger.Debug("Item {itemId} not yet ready. Trying again (attempt {attempt})", itemId, i); }
            );
            issueIfRequired(item);
        }

        private void issueIfRequired(ItemDto item)
        {
            var page = getPage(item);
            if (page == null)
            {
                _logger.Warning("Page could not be found for item {itemId}", item.Id);
                return;
            }

            _logger.Debug("Checking if thumbnail required for page {pageId}", page.Id);
            // A thumbnail is skipped only when both tests pass. For example,
            // ThumbnailSize.NoThumbnail with Detail.ShowThumbnails true still requests one, and a
            // null Detail counts as not showing thumbnails.
            if (page.Display.List.Content.ThumbnailSize == ThumbnailSize.NoThumbnail)
                if (!(page.Display.List.Detail?.ShowThumbnails ?? false))
                {
                    _logger.Debug("Page {pageId} does not require thumbnails, therefore not requesting", page.Id);
                    return;
                }

            _thumbnailDispatcher.Enqueue(item.File.Id);
            _logger.Debug("Thumbnail requested for {fileId}", item.File.Id);
        }

        /// <summary>
        /// Picks the first indexing page whose queue types include the item's queue type id. It
        /// yields null when no page matches, and issueIfRequired then logs a warning and requests
        /// nothing.
        /// </summary>
        private IIndexingPage getPage(ItemDto item) =>
            _pageManagement
                .GetPages()
                .OfType<IIndexingPage>()
                .FirstOrDefault(p => p.QueueTypes.Any(t => t.Id == item.Queue.TypeId));
    }
}
