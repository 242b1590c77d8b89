/*
 * Validates the stage, loads the item and its file, creates the folder and picks the target path.
 * It then copies the subject there and, if configured, writes the metadata through the output
 * strategy for the page named by the context. All disk access goes through IFileSystem. Every
 * failure throws instead of returning a failed result.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Processor;
using Serilog;

namespace PriraTor.WebApps.Indexing.Processing.Processing
{
    /// <summary>
    /// Writes the item's file into the stage's folder, under the configured file name (keeping the
    /// file's extension) or else its own, and its metadata as XML beside it when asked to. With
    /// UniqueFilename a taken name gets a number: scan.pdf, scan (2).pdf, ...
    /// </summary>
    public class ExportFileProcessorStageExecutor : IProcessorStageExecutor<ExportFileProcessorStage>
    {
        private readonly IRepository<IDomainEvent> _repository;
        private readonly IFileStorageRepository _files;
        private readonly IPageManagementService _pageManagement;
        private readonly IIndexingMetadataOutputStrategy _metadataOutput;
        private readonly IFileSystem _filesystem;
        private readonly ILogger _logger = Log.ForContext<ExportFileProcessorStageExecutor>();

        public ExportFileProcessorStageExecutor(IRepository<IDomainEvent> repository, IFileStorageRepository files, IPageManagementService pageManagement,
            IIndexingMetadataOutputStrategy metadataOutput, IFileSystem filesystem)
        {
            _repository = repository;
            _files = files;
            _pageManagement = pageManagement;
            _metadataOutput = metadataOutput;
            _filesystem = filesystem;
        }

        public async Task<ProcessorStageResult> Execute(ProcessorStageContext context, CancellationToken ct)
        {
            // A stage of the wrong configuration type throws before anything is read.
            var stage = context.Stage as ExportFileProcessorStage ?? throw new InvalidOperationException("Stage configuration is not an export stage");
            if (string.IsNullOrWhiteSpace(stage.Directory))
                throw new InvalidOperationException("Export stage has no directory");

            var item = _repository.Get<Domain.Item.Item>(context.ItemId) ?? throw new InvalidOperationException($"Item {context.ItemId} could not be found");
            var file = _files.Get(item.FileId) ?? throw new InvalidOperationException($"File {item.FileId} could not be found");
            // Both a missing subject and a subject whose content does not exist are rejected.
            if (file.Subject == null || !file.Subject.Exists)
                throw new InvalidOperationException($"File {file.Id} has no subject to export");

            // CreateDirectory does nothing when the folder already exists.
            _filesystem.Directory.CreateDirectory(stage.Directory);
            var extension = _filesystem.Path.GetExtension(file.Subject.Name);
            // Filename "invoice" or "invoice.pdf" with the subject "scan.tif" both give
            // "invoice.tif".
            var name = string.IsNullOrWhiteSpace(stage.Filename)
                ? file.Subject.Name
                : _filesystem.Path.ChangeExtension(stage.Filename, extension);
            var target = _filesystem.Path.Combine(stage.Directory, name);

            if (stage.UniqueFilename)
            {
                // Numbering starts at 2, so the first renamed copy is "scan (2).pdf".
                var index = 2;
                var baseName = _filesystem.Path.GetFileNameWithoutExtension(name);
                // When metadata is included, a taken .xml name also counts as a clash, so both
                // files keep the same base name. For example, if scan.pdf is free but scan.xml
                // exists, the target becomes scan (2).pdf.
                while (_filesystem.File.Exists(target) || (stage.IncludeMetadata && _filesystem.File.Exists(_filesystem.Path.ChangeExtension(target, "xml"))))
                {
                    // Each candidate is built from the original base name, so names never nest as
                    // "scan (2) (3)".
                    target = _filesystem.Path.Combine(stage.Directory, $"{baseName} ({index++}){extension}");
                }
            }

            _logger.Debug("Exporting file {fileId} of item {itemId} to {path}", file.Id, item.Id, target);
            // FileMode.Create overwrites an existing file, which is what happens when
            // UniqueFilename is off.
            using (var output = _filesystem.FileStream.Create(target, FileMode.Create))
            using (var subject = file.Subject.Open())
            {
                // 81920 is the usual CopyToAsync buffer size. The token lets a cancellation stop
                // the copy.
                await subject.CopyToAsync(output, 81920, ct);
            }

            if (stage.IncludeMetadata)
            {
                // The page is looked up only when metadata is wanted, and by then the exported
                // file has already been written.
                var page = _pageManagement.GetPages().OfType<IIndexingPage>().FirstOrDefault(p => p.Id == context.PageId)
                           ?? throw new InvalidOperationException($"Page {context.PageId} could not be found");
                // The metadata file has the same path with the ".xml" extension.
                using (var output = _filesystem.FileStream.Create(_filesystem.Path.ChangeExtension(target, "xml"), FileMode.Create))
                {
                    _metadataOutput.Write(file, page, context, output);
                }
            }

            return new ProcessorStageResult { Id = stage.Id, State = StageStatus.Succeeded };
        }

        /// <summary>
        /// Reports success and removes no written files.
        /// </summary>
        public bool Rollback(ProcessorStageContext context) => true;
    }
}
