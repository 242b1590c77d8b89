/*
 * Runs a processing stage that sends an item's file, together with a generated XML metadata file,
 * to a server target. Execute checks the stage type, stores the stage and loads the item from the
 * event repository. uploadFiles then has getFiles write both files into a fresh temporary
 * directory and passes that directory's files to the upload facade with the stage's target and
 * route. The directory is deleted in a finally block, so it goes whether the upload succeeds or
 * throws. Rollback undoes nothing and reports true.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Item;
using PriraTor.WebApps.Indexing.Domain.Processor;
using PriraTor.WebApps.Indexing.Processing.Processing;
using PriraTor.WebApps.Integrations.PriraTor;
using Serilog;
using Serilog.Context;

namespace WelroMex.Indexing.Processing.Executors
{
    internal class PriraTorServerStageExecutor : IProcessorStageExecutor<PriraTorServerStage>
    {
        private readonly ILogger _logger = Log.ForContext<PriraTorServerStageExecutor>();
        private readonly IRepository<IDomainEvent> _repository;
        private readonly IPriraTorServerUploadFacade _uploadFacade;
        private readonly IFileStorageRepository _fileManagement;
        private readonly IIndexingMetadataOutputStrategy _metadataExportStrategy;
        private readonly System.IO.Abstractions.IFileSystem _filesystem;
        private readonly IPageManagementService _pageManagement;
        
        /// <summary>
        /// Holds the stage from the most recent Execute call. uploadFiles reads the target and
        /// route from it, so it must be assigned before uploading.
        /// </summary>
        public PriraTorServerStage Stage { get; private set; }

        public PriraTorServerStageExecutor(IRepository<IDomainEvent> repository,
            IFileStorageRepository fileManagement,
            IIndexingMetadataOutputStrategy metadataExportStrategy,
            System.IO.Abstractions.IFileSystem filesystem,
            IPageManagementService pageManagement,
            IPriraTorServerUploadFacade uploadFacade)
        {
            _repository = repository;
            _fileManagement = fileManagement;
            _metadataExportStrategy = metadataExportStrategy;
            _filesystem = filesystem;
            _pageManagement = pageManagement;
            _uploadFacade = uploadFacade;
        }

        public async Task<ProcessorStageResult> Execute(ProcessorStageContext context, CancellationToken ct)
        {
            // Attaches the stage id to every log event written until Execute returns.
            using var _ = LogContext.PushProperty("processorStageId", context.Stage.Id);
            // The type pattern both rejects other stage configurations and gives a typed variable
            // for the cast.
            if (context.Stage is not PriraTorServerStage stage)
                throw new InvalidOperationException("Provided stage configuration is not of a valid type");
            Stage = stage;

            var item = _repository.Get<Item>(context.ItemId);
            if (item == null)
            {
                _logger.Warning("Could not find item {itemId} for execution", context.ItemId);
                throw new InvalidOperationException($"Item {context.ItemId} could not be found");
            }

            await uploadFiles(item, context, ct);

            _logger.Debug("Export successful. Returning success result");
            // A success result is returned only when the upload completed; any failure leaves
            // Execute as an exception.
            return new ProcessorStageResult
            {
                Id = context.Stage.Id,
                State = StageStatus.Succeeded
            };
        }

        private async Task uploadFiles(Item item, ProcessorStageContext context, CancellationToken ct)
        {
            _logger.Debug("Uploading as per provided configuration");
            _logger.Verbose("Configuration: {@configuration}", context.Payload);

            // Declared outside the try block so the finally block can reach it. It stays null if
            // getFiles throws.
            System.IO.Abstractions.DirectoryInfoBase tempDir = default;

            try
            {
                tempDir = await getFiles(item, context);

                // Both the content file and the metadata file in the temporary directory are
                // uploaded together. A missing RouteId becomes the default value of its type.
                await _uploadFacade.Upload(
                    Stage.TargetId,
                    new TargetRoute { Id = Stage.RouteId.GetValueOrDefault(), Name = Stage.RouteName },
                    tempDir.GetFiles(),
                    ct
                );
            }
            finally
            {
                _logger.Debug("Cleaning up temp directory");
                // The property pattern is false for null, so a failed getFiles skips the delete.
                // Delete(true) removes the directory together with everything in it.
                if(tempDir is {Exists: true})
                    tempDir.Delete(true);
            }
        }

        private async Task<System.IO.Abstractions.DirectoryInfoBase> getFiles(Item item, ProcessorStageContext context)
        {
            var dir = createTemporaryDirectory();

            _logger.Debug("Getting file {fileId}", item.FileId);

            var file = _fileManagement.Get(item.FileId);
            if (file == null)
            {
                _logger.Warning("Could not find file {fileId}", item.FileId);
                throw new InvalidOperationException($"Failed to find file {item.FileId}");
            }

            _logger.Debug("Using file {fileId}", file.Id);
            _logger.Debug("Outputting file to temp directory");
            // FileMode.CreateNew fails if the name already exists. In a freshly created directory,
            // only the metadata file could clash, which is why the metadata name is adjusted
            // below.
            using (var fileStream =
                         _filesystem.FileStream.Create(
                             _filesystem.Path.Combine(dir.FullName, file.Subject.Name),
                             System.IO.FileMode.CreateNew))
            {
                using var subjectStream = file.Subject.Open();
                await subjectStream.CopyToAsync(fileStream);
            }

            // A missing page throws at this point, after the content file has been written,
            // because the metadata writer needs the page.
            var page = _pageManagement
                .GetPages()
                .OfType<IIndexingPage>()
                .FirstOrDefault(indexingPage => indexingPage.Id == context.PageId);
            if (page == null)
            {
                _logger.Warning("Could not find page {PageId}", context.PageId);
                throw new InvalidOperationException("Failed to find page " + context.PageId);
            }

            _logger.Debug("Outputting metadata to temp directory");
            // The metadata name is derived from the content name. "scan.pdf" becomes "scan.xml".
            // "data.xml" would stay "data.xml", which would collide under CreateNew, so it becomes
            // "data.xml.xml". The comparison ignores case, so "DATA.XML" becomes "DATA.XML.xml".
            var metadataName = _filesystem.Path.ChangeExtension(file.Subject.Name, "xml");
            if (string.Equals(metadataName, file.Subject.Name, StringComparison.OrdinalIgnoreCase))
                metadataName = file.Subject.Name + ".xml";
            using (var outputStream =
                         _filesystem.FileStream.Create(
                             _filesystem.Path.Combine(dir.FullName, metadataName),
                             System.IO.FileMode.CreateNew))
            {
                _metadataExportStrategy.Write(file, page, context, outputStream);
            }

            return dir;
        }

        private System.IO.Abstractions.DirectoryInfoBase createTemporaryDirectory()
        {
            _logger.Debug("Creating temporary directory for accumulating files for upload to PriraTor Server");
            // The directory sits under the system temp path and is named with a new GUID in
            // hyphenated "D" form, so each call gets its own directory.
            var dirName = _filesystem.Path.Combine(_filesystem.Path.GetTempPath(), Guid.NewGuid().ToString("D"));
            var dir = _filesystem.DirectoryInfo.FromDirectoryName(dirName);
            dir.Create();
            _logger.Debug("Created direcotory {path}", dir.FullName);
            return (System.IO.Abstractions.DirectoryInfoBase)dir;
        }

        /// <summary>
        /// Always reports success. Files already uploaded are left in place.
        /// </summary>
        public bool Rollback(ProcessorStageContext context)
        {
            return true;
        }
    }
}
