/*
 * Imports the files found in the pending folders of enabled indexing pages. ScanQueues collects
 * each page's folder and hands every file to import. For each file, import looks up the page's
 * default queue and stores the file, or the whole bundle for .ewb files. It then creates an item
 * as the "system" user and a pre-processor for it, and only then deletes the file from the folder.
 * A file that cannot be opened yet stays put and is tried again on a later scan.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Commands.Item;
using PriraTor.WebApps.Indexing.Domain.Commands.PreProcessor;
using PriraTor.WebApps.Metadata.Values;
using Serilog;

namespace PriraTor.WebApps.Indexing.Services
{
    /// <summary>
    /// Imports the files dropped into the pending (import) folder of each enabled indexing page: each
    /// becomes an item in the page's default queue, is pre-processed, and is removed from the folder.
    /// Bundles (.ewb) are imported whole.
    /// </summary>
    public class QueueScanner
    {
        /// <summary>
        /// User recorded as the creator of every imported item.
        /// </summary>
        internal const string User = "system";

        private readonly IPageManagementService _pageManagement;
        private readonly IQueueService _queues;
        private readonly IFilesystemFacade _files;
        private readonly IMediator _mediator;
        private readonly IFileSystem _filesystem;
        private readonly ILogger _logger = Log.ForContext<QueueScanner>();

        public QueueScanner(IPageManagementService pageManagement, IQueueService queues, IFilesystemFacade files, IMediator mediator, IFileSystem filesystem)
        {
            _pageManagement = pageManagement;
            _queues = queues;
            _files = files;
            _mediator = mediator;
            _filesystem = filesystem;
        }

        public async Task ScanQueues(CancellationToken ct)
        {
            // Only pages that wrap an RIAPage yield a folder. Every other page gets a null folder
            // and is dropped here, as is any folder that does not exist.
            var pages = _pageManagement.GetPages().OfType<IIndexingPage>().Where(p => p.Enabled)
                .Select(p => (Page: p, Directory: ((p as LegacyPage)?.Page as RIAPage)?.PendingDirectory))
                .Where(p => !string.IsNullOrWhiteSpace(p.Directory) && _filesystem.Directory.Exists(p.Directory))
                .ToList();

            foreach (var (page, directory) in pages)
            {
                // Only files directly in the folder are listed. Subfolders are not scanned.
                foreach (var path in _filesystem.Directory.GetFiles(directory))
                {
                    // Cancellation is checked before each file and ends the scan by throwing.
                    ct.ThrowIfCancellationRequested();
                    try
                    {
                        await import(page, path, ct);
                    }
                    catch (IOException ex)
                    {
                        _logger.Debug(ex, "File {path} is not ready to import", path);
                    }
                }
            }
        }

        private async Task import(IIndexingPage page, string path, CancellationToken ct)
        {
            var queueId = await _queues.GetDefaultQueueForPage(page.Id, ct);
            // Without a queue the file is left in the folder, so the same warning repeats on every
            // scan.
            if (queueId == null)
            {
                _logger.Warning("Page {pageId} has no queue to import {path} into", page.Id, path);
                return;
            }

            FileId fileId;
            // Opening with no sharing fails with an IOException while another process still holds
            // the file, and it keeps others out during the read.
            using (var stream = _filesystem.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // The extension is compared ignoring case, so "scan.EWB" is imported as a bundle.
                // Other files are stored under their own name with empty metadata.
                fileId = string.Equals(_filesystem.Path.GetExtension(path), ".ewb", StringComparison.OrdinalIgnoreCase)
                    ? await _files.ImportBundle(stream)
                    : await _files.Create(stream, _filesystem.Path.GetFileName(path), new MetadataCollection());
            }

            var itemId = await _mediator.Send(new CreateItemCommand(User, queueId.Value, (Guid)fileId), ct);
            await _mediator.Send(new CreatePreProcessorCommand(itemId), ct);
            // The file is deleted only after the item and pre-processor exist. If a later step
            // fails after the file has been stored, the file stays in the folder and is imported
            // again on the next scan.
            _filesystem.File.Delete(path);
            _logger.Information("Imported {path} into queue {queueId} as item {itemId}", path, queueId, itemId);
        }
    }
}
