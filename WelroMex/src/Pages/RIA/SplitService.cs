/*
 * Splits one indexed item's PDF in two at a page index. Pages from the index to the end become a
 * new stored file, and the earlier pages replace the source item's file. The source is first
 * copied into a temporary file. Each half is produced into its own temporary file and then copied
 * into storage, all inside nested blocks whose temporary files delete themselves on close. After
 * commit, a split command is sent and its result is returned.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Aspose.Pdf.Facades;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Commands.Item;
using PriraTor.WebApps.Indexing.Domain.Item;
using PriraTor.WebApps.Indexing.Services;
using PriraTor.WebApps.Metadata.Values;
using MediatR;
using IFileSystem = System.IO.Abstractions.IFileSystem;

namespace WelroMex.Pages.RIA
{
    public class SplitService : ISplitService
    {
        private readonly IFileSystem _filesystem;
        private readonly IFileStorageRepository _fileRepository;
        private readonly PriraTor.WebApps.Common.Infrastructure.EventStore.IRepository<PriraTor.WebApps.Common.Domain.IDomainEvent> _repository;
        private readonly IMediator _mediator;
        private readonly Serilog.ILogger _logger = Serilog.Log.ForContext<SplitService>();

        public SplitService(
            IFileSystem filesystem, 
            IFileStorageRepository fileRepository,
            PriraTor.WebApps.Common.Infrastructure.EventStore.IRepository<PriraTor.WebApps.Common.Domain.IDomainEvent> repository, 
            IMediator mediator)
        {
            _filesystem = filesystem;
            _fileRepository = fileRepository;
            _repository = repository;
            _mediator = mediator;
        }

        public async Task<Guid[]> Split(Guid sourceId, SplitTargets targets, string user)
        {
            // Exactly one target is required. An empty or multi-target request throws before any
            // file work starts.
            if (targets.Targets.Count() != 1)
            {
                throw new InvalidOperationException("Split only supports a single target");
            }

            var item = _repository.Get<Item>(sourceId);
            var sourceFile = _fileRepository.Get(item.FileId);

            var target = targets.Targets.Single();
            var pageNumber = target.Index;
            // The target name always gets a .pdf extension, so "scan.tif" becomes "scan.pdf".
            var targetName = _filesystem.Path.ChangeExtension(target.Name, "pdf");

            _logger.Debug("Beginning to split a document: " + sourceFile.Subject.Name);

            var pdfEditor = new PdfFileEditor();
            IFile targetFile;
            using (var tempOriginalStream = _filesystem.FileStream.Create(_filesystem.Path.GetTempFileName(), FileMode.Truncate, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose))
            {
                using (var sourceSubjectStream = sourceFile.Subject.Open())
                {
                    await sourceSubjectStream.CopyToAsync(tempOriginalStream);
                }

                // The stream is rewound after the copy so the PDF editor reads from the beginning.
                tempOriginalStream.Position = 0;

                using (var tempTargetStream = _filesystem.FileStream.Create(_filesystem.Path.GetTempFileName(), FileMode.Truncate, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose))
                {
                    using (var tempSourceStream = _filesystem.FileStream.Create(_filesystem.Path.GetTempFileName(), FileMode.Truncate, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose))
                    {
                        _logger.Debug($"Splitting pages: {pageNumber} to {targetName}");

                        // Example: for a 10-page document with index 4, the target receives pages
                        // 4 to 10. SplitFromFirst with 3 then leaves pages 1 to 3 for the source.
                        pdfEditor.SplitToEnd(tempOriginalStream, pageNumber, tempTargetStream);

                        // The previous split has consumed the stream, so it must be rewound before
                        // the second split reads it again.
                        tempOriginalStream.Position = 0;

                        _logger.Debug($"Splitting pages: {pageNumber} to {targetName}");

                        pdfEditor.SplitFromFirst(tempOriginalStream, pageNumber - 1, tempSourceStream);

                        // A new file record is created to hold the extracted pages before its
                        // subject is given a name and content.
                        targetFile = _fileRepository.Create();
                        await targetFile.Subject.Create(targetName, false);

                        using (var targetStream = targetFile.Subject.Open())
                        {
                            tempTargetStream.Position = 0;

                            await tempTargetStream.CopyToAsync(targetStream);
                        }

                        // A target without metadata gets an empty collection rather than null.
                        targetFile.Metadata = target.Metadata ?? MetadataCollection.Empty;

                        // The source subject is recreated under its existing name so it can be
                        // overwritten with only the leading pages.
                        await sourceFile.Subject.Create(sourceFile.Subject.Name, true);

                        using (var sourceSubjectStream = sourceFile.Subject.Open())
                        {
                            tempSourceStream.Position = 0;

                            await tempSourceStream.CopyToAsync(sourceSubjectStream);
                        }
                    }
                }
            }

            // Changes are committed only after both halves have been written, and after the
            // temporary files are already deleted.
            await _fileRepository.Commit();

            // The command receives the source item and the single new file id. The ids it returns
            // are passed back to the caller.
            var splitId = await _mediator.Send(new SplitItemCommand(sourceId, new[]{targetFile.Id}, user));

            _logger.Debug("successfully split document: " + sourceFile.Subject.Name + " and " + targetName);
            return splitId;
        }
    }
}
