/*
 * Quartz job that finds indexed files still lacking a thumbnail and enqueues their ids on the
 * thumbnail dispatcher; it renders nothing itself. It walks enabled indexing pages that show
 * thumbnails, then their non-deleted queue types and each queue of those types. For each queue it
 * reads the active items in batches of 100, loads that batch's files with artefacts only and
 * checks them one by one. DisallowConcurrentExecution prevents two scans from overlapping.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.FileManagement.ThumbnailGenerator;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.SDK.FileManagement.Bundle;
using Microsoft.EntityFrameworkCore;
using Quartz;
using Serilog;

namespace WelroMex.Infrastructure.Scheduler
{
    [DisallowConcurrentExecution]
    internal class IndexingThumbnailGenerator : IJob
    {
        /// <summary>
        /// File loads bring only artefacts, the one collection checkThumbnail inspects. History,
        /// metadata and attachments are left out.
        /// </summary>
        static readonly FileDetailInclusions Inclusions = new FileDetailInclusions
        {
            Artefacts = true,
            History = false,
            Metadata = false,
            Attachments = false
        };

        readonly IndexingReadContext _readContext;
        readonly IPageManagementService _pageManagement;
        readonly IFileStorageRepository _fileRepository;
        readonly ThumbnailDispatcher _dispatcher;
        readonly ILogger _logger = Log.ForContext<IndexingThumbnailGenerator>();

        public IndexingThumbnailGenerator(IndexingReadContext readContext, IPageManagementService pageManagement, IFileStorageRepository fileRepository, ThumbnailDispatcher dispatcher)
        {
            _readContext = readContext;
            _pageManagement = pageManagement;
            _fileRepository = fileRepository;
            _dispatcher = dispatcher;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            var cancellationToken = context.CancellationToken;

            _logger.Information("Checking for existing items that require thumbnails");

            var pages = _pageManagement.GetPages().OfType<IIndexingPage>();

            // A page qualifies if its list content has a thumbnail size other than None, or if its
            // detail view shows thumbnails. A null Detail counts as not showing them.
            var requiresThumbnail = pages
                .Where(p => p.Enabled)
                .Where(p => p.Display.List.Content.ThumbnailSize != ThumbnailSize.None || p.Display.List.Detail?.ShowThumbnails == true);

            foreach (var page in requiresThumbnail)
            {
                _logger.Debug("Checking page {pageId}", page.Id);

                foreach (var queueType in page.QueueTypes.Where(t => !t.Deleted))
                {
                    _logger.Debug("Checking queueType {typeId}", queueType.Id);

                    // Queues are read untracked because this job only reads from the context.
                    var queues = await _readContext.Queues
                        .Where(q => q.TypeId == queueType.Id)
                        .AsNoTracking()
                        .ToListAsync(cancellationToken);

                    foreach (var queue in queues)
                    {
                        // Paging uses Skip(batchSize * batch): batch 0 covers rows 0–99, and batch
                        // 3 skips 300 rows and takes the next 100.
                        const int batchSize = 100;

                        var batch = 0;

                        _logger.Debug("Checking queue {queueId}", queue.Id);
                        while (true)
                        {
                            // Cancellation is checked once per batch, and the exception leaves
                            // Execute uncaught.
                            cancellationToken.ThrowIfCancellationRequested();

                            var fileIds = await _readContext.Items
                                .Where(i => i.Queue.Id == queue.Id)
                                .Where(i => i.Status == ItemStatus.Active)
                                .AsNoTracking()
                                .Skip(batchSize * batch)
                                .Take(batchSize)
                                .Select(i => i.File.Id)
                                .ToListAsync(cancellationToken);

                            // An empty page of results ends the loop, so a queue with no active
                            // items costs a single query.
                            if (!fileIds.Any())
                            {
                                break;
                            }

                            // One repository call fetches all files of the batch by id.
                            foreach (var file in await _fileRepository.Get(fileIds.ToArray(), Inclusions, cancellationToken))
                            {
                                _logger.Debug("Checking file {fileId}", file.Id);

                                checkThumbnail(file);
                            }

                            ++batch;
                        }
                    }
                }
            }

            _logger.Information("Finished checking for existing items that require thumbnails");
        }

        /// <summary>
        /// Files without a subject are skipped. Files with a subject are enqueued only if none of
        /// their artefacts is a thumbnail.
        /// </summary>
        void checkThumbnail(IFile file)
        {
            if(!file.Subject.Exists)
            {
                _logger.Debug("File {fileId} has no subject. No thumbnail will be generated", file.Id);
                return;
            }

            // All on an empty artefact list is true, so a file with no artefacts at all is
            // enqueued.
            if (file.Artefacts.All(a => a.Info.Type != FileManagementTds.Constants.ArtefactTypes.Thumbnail))
            {
                _logger.Debug("Thumbnail does not exist for {fileId}. Enqueued for generation", file.Id);

                _dispatcher.Enqueue(file.Id);
                return;
            }

            _logger.Debug("File {fileId} has an existing thumbnail. Skipping", file.Id);
        }
    }
}
