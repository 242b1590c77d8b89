/*
 * Pre-processing stage that runs OCR on an item's file with Aspose.Pdf and replaces the file's
 * content with the result. Execute loads the item, its file and the page, and throws if any of
 * them is missing. It asks the validator whether OCR is needed and returns Skipped if not.
 * Otherwise ProcessDocument OCRs an in-memory copy of the content, and UpdateFile swaps it into
 * the file's subject before the file is saved. All work is synchronous, and the result is wrapped
 * in a completed task.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Pdf;
using Aspose.Pdf.Plugins;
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
using PriraTor.WebApps.SDK.Core.Serilog;
using Serilog;
using Serilog.Context;
using File = System.IO.File;

namespace PriraTor.WebApps.Indexing.PreProcessor.OCR
{
    public class OcrStageExecutor : IPreProcessorStageExecutor
    {
        private readonly IRepository<IDomainEvent> _repository;
        private readonly IFileStorageRepository _fileManagement;
        private readonly IPageManagementService _pageManagement;
        private readonly IOcrStageValidator _validator;

        [SuppressMessage("ReSharper", "PrivateFieldCanBeConvertedToLocalVariable")]
        private readonly ILogger _logger = Log.ForContext<OcrStageExecutor>();

        public OcrStageExecutor(
            IRepository<IDomainEvent> repository,
            IFileStorageRepository fileManagement,
            IPageManagementService pageManagement,
            IOcrStageValidator validator
        )
        {
            _repository = repository;
            _fileManagement = fileManagement;
            _pageManagement = pageManagement;
            _validator = validator;
        }

        public Task<PreProcessorStageResult> Execute(PreProcessorStageContext context, ILogger logger, CancellationToken ct)
        {
            // Attaches the stage id to every log event written until Execute returns.
            using var _ = LogContext.PushProperty("preProcessorStageId", context.Stage.Id);
            logger.Debug("Using {executor}", nameof(OcrStageExecutor));
            var stage = context.Stage;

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

            // The page is only checked for existence here, but a missing page still fails the
            // stage before any OCR runs.
            var page = _pageManagement
                .GetPages()
                .OfType<IIndexingPage>()
                .FirstOrDefault(p => p.Id == context.PageId);

            if (page == null)
            {
                logger.Warning("Could not find page {pageId}", context.PageId);
                throw new InvalidOperationException("Could not find page " + context.PageId);
            }

            if (_validator.RequiresAction(file) == false)
            {
                logger.Debug("File does not require OCR; skipping...");
                return Task.FromResult(new PreProcessorStageResult
                {
                    Id = context.Stage.Id,
                    State = StageStatus.Skipped
                });
            }

            logger.Debug("Attempting to process");
            using (logger.Time("OCR Operation"))
            {
                // The OCR output stream is disposed once the file has been updated and the result
                // returned.
                using var bestStream = ProcessDocument(logger, stage, file);

                using (logger.Time("Update file and metadata"))
                {
                    UpdateFile(file, bestStream, logger);
                    _fileManagement.Save(file);
                    logger.Debug("File properly updated");
                }

                return Task.FromResult(new PreProcessorStageResult
                {
                    Id = context.Stage.Id,
                    State = StageStatus.Succeeded
                });
            }
        }

        private Stream ProcessDocument(ILogger logger, IPreProcessorStage stage, IFile file)
        {
            // The content is copied to memory and rewound so Document reads it from the start. The
            // subject stream is closed as soon as the copy finishes.
            using var fileStream = new MemoryStream();
            {
                using var subjectStream = file.Subject.Open();
                subjectStream.CopyTo(fileStream);
            };
            fileStream.Position = 0;
            
            using var document = new Document(fileStream);
            using var ocr = new Ocr(Configuration.Path);

            // Falls back to "english" when Args is null or has no Languages value. A configured
            // value such as "german" is passed to the OCR engine unchanged.
            var language = (string) stage.Args?.Languages ?? "english";

            logger.Debug("Applying language: {language}", language);
            ocr.Language(language);
            ocr.FastMode(false);

            document.ProcessOCR(ocr);

            // Left open and returned, so the caller owns and disposes it. Save leaves its position
            // at the end.
            var ocrOutput = new MemoryStream();
            document.Save(ocrOutput);

            return ocrOutput;
        }

        /// <summary>
        /// Reports success without restoring anything; the old content removed by UpdateFile is not
        /// brought back.
        /// </summary>
        public bool Rollback(PreProcessorStageContext context)
        {
            return true;
        }

        private void UpdateFile(IFile model, Stream newStream, ILogger logger)
        {
            logger.Debug("Attempting to copy to new file");
            using (logger.Time("Removing existing subject"))
            {
                // The old subject is removed before the new content is added, and only if it
                // exists. Wait blocks until each asynchronous storage call completes.
                if (model.Subject.Exists)
                {
                    logger.Debug("Removing existing subject");
                    model.Subject.Remove().Wait();
                }
            }

            using (logger.Time("Copy best file to new subject"))
            {
                logger.Debug("Copying best file to new subject");
                // Rewinding is needed because Save left the position at the end; without it,
                // nothing would be copied into the subject.
                newStream.Position = 0;
                model.Subject.Add(newStream).Wait();
            }

            logger.Debug("File copied and saved");
        }

        /// <summary>
        /// Throws on a missing file instead of returning null, so the caller's own null check is
        /// never reached.
        /// </summary>
        private IFile retrieveFile(Guid fileId, ILogger logger)
        {
            using var _ = logger.Time("Retrieve file");
            var file = _fileManagement.Get(fileId);
            if (file == null)
                throw new InvalidOperationException($"Could not find file {fileId}");

            return file;
        }
    }
}
