/*
 * Runs a pre-processing stage that pulls processed copies of an item's file back from the capture
 * server. Execute loads the item, its file and the matching indexing page, then asks the download
 * facade for files matching the file's subject name. For each download it applies the XML metadata
 * stored beside it through the import strategy, then swaps the download in as the file subject,
 * saving the file after each step. The downloaded files are deleted in a finally block whether or
 * not that loop succeeds. Only a run with no exception returns a result, which marks the stage as
 * Succeeded and managed.
 */
using System;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Item;
using PriraTor.WebApps.Indexing.Domain.PreProcessor;
using PriraTor.WebApps.Indexing.Processing.PreProcessing;
using PriraTor.WebApps.Indexing.Processing.Processing;
using PriraTor.WebApps.Integrations.PriraTor;
using PriraTor.WebApps.SDK.Core.Serilog;
using Serilog;
using Serilog.Context;
using IFile = PriraTor.WebApps.FileManagement.IFile;

namespace WelroMex.Indexing.PreProcessing.Executors
{
    /// <summary>
    /// Downloads processed copies of the item's file from the capture server, applies each copy's
    /// XML metadata, replaces the file subject with the copy, and deletes the downloaded files.
    /// </summary>
    public class PriraTorPreProcessingStageExecutor : IPreProcessorStageExecutor
    {
        private readonly ILogger _logger = Log.ForContext<PriraTorPreProcessingStageExecutor>();
        /// <summary>
        /// Loads domain objects such as the Item by id; a null result is treated as a missing item.
        /// </summary>
        private readonly IRepository<IDomainEvent> _repository;
        private readonly IPriraTorServerDownloadFacade _downloadFacade;
        private readonly IFileStorageRepository _fileManagement;
        private readonly IPageManagementService _pageManagement;
        private readonly IFileSystem _filesystem;
        private readonly ICaptureMetadataImportStrategy _captureImportStrategy;

        /// <summary>
        /// Every dependency is stored exactly as given, with no null checks, so a missing one only
        /// fails when Execute reaches it.
        /// </summary>
        public PriraTorPreProcessingStageExecutor(
            IRepository<IDomainEvent> repository,
            IFileStorageRepository fileManagement,
            IPageManagementService pageManagement,
            IFileSystem filesystem,
            ICaptureMetadataImportStrategy captureImportStrategy,
            IPriraTorServerDownloadFacade downloadFacade
        )
        {
            _repository = repository;
            _fileManagement = fileManagement;
            _pageManagement = pageManagement;
            _filesystem = filesystem;
            _captureImportStrategy = captureImportStrategy;
            _downloadFacade = downloadFacade;
        }

        public async Task<PreProcessorStageResult> Execute(PreProcessorStageContext context, ILogger logger, CancellationToken ct)
        {
            // Adds the stage id to Serilog's log context for the rest of this method; the using
            // declaration removes it again when Execute returns.
            using var _ = LogContext.PushProperty("preProcessorStageId", context.Stage.Id);

            logger.Debug("Using {executor}", nameof(PriraTorPreProcessingStageExecutor));
            var stage = context.Stage;

            // A missing item is logged and then thrown as an InvalidOperationException, so the
            // stage fails without returning a result.
            var item = _repository.Get<Item>(context.ItemId);
            if (item == null)
            {
                logger.Warning("Could not find item {itemId} for execution", context.ItemId);
                throw new InvalidOperationException("Could not find item " + context.ItemId);
            }

            var file = retrieveFile(item.FileId, logger);
            if (file == null)
            {
                logger.Warning("Could not find file {fileId} from item {itemId}", item.FileId, item.Id);
                throw new InvalidOperationException(
                    $"Could not find file {item.FileId} from item {item.Id}"
                );
            }

            // Searches every page for an indexing page with the context's page id; a page of
            // another kind is ignored even if its id matches.
            var page = _pageManagement
                .GetPages()
                .OfType<IIndexingPage>()
                .FirstOrDefault(p => p.Id == context.PageId);

            if (page == null)
            {
                logger.Warning("Could not find page {pageId}", context.PageId);
                throw new InvalidOperationException("Could not find page " + context.PageId);
            }

            // The lookup uses the file's subject name, so the server-side file must keep the same
            // name.
            var best = await _downloadFacade.GetFiles(
                           stage.TargetId,
                           new PathConfiguration
                           {
                               AdditionalPath = stage.AdditionalPath,
                               NotFoundPath = stage.NotFoundPath,
                               CompletedPath = stage.CompletedPath,
                               PredefinedPath = stage.PredefinedPath,
                               PathResolutionStrategy = PathResolutionStrategy.Direct
                           },
                           new[] {file.Subject.Name},
                           ct
                       ).ConfigureAwait(false);

            // An empty result fails the stage instead of silently succeeding.
            if (!best.Files.Any())
            {
                logger.Debug("File was not retrieved from PriraTor Server");

                throw new InvalidOperationException(
                    $"Server returned search results but associated file {file.Subject.Name} could not be found and was not downloaded");
            }

            // If applying metadata or moving a file throws, the finally block still deletes the
            // downloads and the exception leaves Execute, so no result is built.
            try
            {
                // Each retrieved file in turn replaces the subject, so with several results the
                // last one processed ends up as the subject.
                foreach (var retrieved in best.Files)
                {
                    logger.Debug("Applying Metadata from file {searchResultFile}", retrieved.FullName);
                    // Metadata is applied and saved before the subject is replaced, so each
                    // download leads to two saves of the same file.
                    await applyMetadata(file, page, retrieved, context, logger);
                    await moveRetrievedFile(file, retrieved, page, logger);
                }

                logger.Debug("File properly updated");
            }
            finally
            {
                logger.Debug("Cleaning up...");
                // Walks the same Files collection again and deletes only its entries; other files
                // created beside them are not touched by this loop.
                foreach (var retrieved in best.Files)
                {
                    if (!retrieved.Exists)
                        continue;
                    logger.Debug($"Deleting file {retrieved.FullName}");
                    retrieved.Delete();
                }
            }

            // Reached only when every download had its metadata applied and was moved without an
            // exception.
            return new PreProcessorStageResult
            {
                Id = context.Stage.Id,
                State = StageStatus.Succeeded,
                Managed = true
            };
        }

        /// <summary>
        /// Nothing is undone here, since the downloads are already deleted and the new subject is
        /// already saved; this always reports success.
        /// </summary>
        public bool Rollback(PreProcessorStageContext context)
        {
            return true;
        }

        /// <summary>
        /// Stores the copy under the subject's name next to the download. When that name is taken
        /// by a file of a different size it tries name.2, name.3 and so on; a same-size file is
        /// reused as is. For example, with scan.pdf already present at another size, the copy goes
        /// to scan.pdf.2.
        /// </summary>
        private async Task moveRetrievedFile(IFile file, IFileInfo retrieved, IIndexingPage page, ILogger logger)
        {
            // The candidate path lies in the download's own directory but uses the subject's name,
            // not the download's name.
            var newFile = _filesystem.FileInfo.FromFileName(_filesystem.Path.Combine(
                retrieved.Directory.FullName,
                file.Subject.Name
            ));
            
            var index = 2;
            // The loop stops at a free name or at an existing file with the same length as the
            // download, so two different files of equal size count as the same file.
            while (newFile.Exists)
            {
                if (newFile.Length == retrieved.Length)
                {
                    logger.Debug("File sizes are equal. Defaulting to existing file. Existing: {existingFile}; New: {newFile}", newFile.Name, retrieved.Name);
                    break;
                }

                // The counter is appended after the full name, extension included, so scan.pdf
                // becomes scan.pdf.2 rather than scan.2.pdf.
                newFile = _filesystem.FileInfo.FromFileName(_filesystem.Path.Combine(
                    retrieved.Directory.FullName,
                    file.Subject.Name + "." + index
                ));
                   
                logger.Debug("Incrementing filenmae. Previous: {previousFile}, New: {newFile}", retrieved.FullName, newFile.FullName);
                index++;
            }

            // Copies only when no reusable file was found.
            if (!newFile.Exists)
            {
                using (var source = retrieved.OpenRead())
                using (var target = newFile.Create())
                {
                    logger.Debug("Copying content from the original file to the retrieved one to avoid duplication");
                    await source.CopyToAsync(target);
                }
            }
            
            // Using declarations are disposed at the end of the method, so both timings run until
            // the method returns and not just over their own step.
            using var __ = logger.Time("Remove existing subject");
            // The old subject is removed before the new content is added.
            if (file.Subject.Exists)
            {
                logger.Debug("Removing existing subject");
                // The old content is removed before the new stream is read; if the Add below
                // throws, this method does not restore it.
                await file.Subject.Remove();
            }

            using var ___ = logger.Time("Copy best file to new subject");
            logger.Debug("Copying best file to new subject");
            // Reads from newFile, which may be an existing same-size file rather than a fresh copy
            // of the download.
            using var fileStream = newFile.OpenRead();
            await file.Subject.Add(fileStream);

            // Persists the new subject. Execute repeats this for each download, so each save
            // replaces the subject written by the one before.
            await _fileManagement.Save(file);
            logger.Debug("File copied and saved");
        }

        private async Task applyMetadata(IFile file, IIndexingPage page, IFileInfo retrieved, PreProcessorStageContext context, ILogger logger )
        {
            using var __ = logger.Time("Read metadata file");
            // Expects an XML file with the same base name beside each downloaded file, e.g.
            // scan.xml for scan.pdf; Open throws if it is missing.
            using var metadataFile = _filesystem.FileStream.Create(_filesystem.Path.ChangeExtension(retrieved.FullName, ".xml"),
                System.IO.FileMode.Open);
   
            // Hands the open XML stream to the import strategy together with the file, page and
            // stage context; the stream stays open until this method returns.
            await _captureImportStrategy.Apply(
                file,
                page,
                context,
                metadataFile
            );
            // Saved straight after the import, so the metadata is already stored even if the later
            // subject swap fails.
            await _fileManagement.Save(file);
        }

        private IFile retrieveFile(Guid fileId, ILogger logger)
        {
            using var _ = logger.Time("Retrieve file");
            var file = _fileManagement.Get(fileId);
            // The exception is thrown here, so Execute's own null check after this call never
            // receives a null from this method.
            if (file == null)
                throw new InvalidOperationException($"Could not find file {fileId}");

            return file;
        }
    }
}
