/*
 * Loads the item from the event repository and its file from file storage, then decides whether to
 * skip. Otherwise it buffers the subject in memory, renders it into a single-page PDF with
 * PdfSharp and replaces the subject with that PDF. The file is then saved through file storage. A
 * missing item or file throws instead of returning a failed result.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Item;
using PriraTor.WebApps.Indexing.Domain.PreProcessor;
using Serilog;

namespace PriraTor.WebApps.Indexing.Processing.PreProcessing
{
    /// <summary>
    /// Converts the item's file to PDF: an image becomes a PDF of one page the size of the image,
    /// and the subject takes the PDF under the same name with the extension ".pdf". A PDF is
    /// skipped; a file that is no image the PDF library reads fails the stage.
    /// </summary>
    public class FileConversionStageExecutor : IPreProcessorStageExecutor
    {
        /// <summary>
        /// Event-sourced repository that items are rebuilt from.
        /// </summary>
        private readonly IRepository<IDomainEvent> _repository;
        private readonly IFileStorageRepository _fileManagement;

        public FileConversionStageExecutor(IRepository<IDomainEvent> repository, IFileStorageRepository fileManagement)
        {
            _repository = repository;
            _fileManagement = fileManagement;
        }

        public async Task<PreProcessorStageResult> Execute(PreProcessorStageContext context, ILogger logger, CancellationToken ct)
        {
            logger.Debug("Using {executor}", nameof(FileConversionStageExecutor));

            // Missing data throws InvalidOperationException and does not return a Failed result.
            var item = _repository.Get<Item>(context.ItemId)
                       ?? throw new InvalidOperationException("Could not find item " + context.ItemId);
            var file = _fileManagement.Get(item.FileId)
                       ?? throw new InvalidOperationException($"Could not find file {item.FileId} from item {item.Id}");

            // A subject that does not exist is skipped as well. The extension test ignores case,
            // so "Scan.PDF" is skipped.
            if (!file.Subject.Exists || string.Equals(Path.GetExtension(file.Subject.Name), ".pdf", StringComparison.OrdinalIgnoreCase))
            {
                logger.Debug("File {name} does not require conversion; skipping...", file.Subject.Name);
                return new PreProcessorStageResult { Id = context.Stage.Id, State = StageStatus.Skipped };
            }

            using (var pdf = new MemoryStream())
            {
                // The subject is copied into memory and its stream closed before conversion
                // starts.
                using (var image = new MemoryStream())
                {
                    using (var subject = file.Subject.Open())
                    {
                        await subject.CopyToAsync(image);
                    }

                    // The copy left the position at the end, and without this rewind the image
                    // reader would see no data.
                    image.Position = 0;
                    toPdf(image, pdf);
                }

                // "scan.tif" becomes "scan.pdf", and a name without an extension gets ".pdf"
                // appended.
                var name = Path.ChangeExtension(file.Subject.Name, ".pdf");
                logger.Debug("Replacing subject {previous} with {name}", file.Subject.Name, name);
                // The new subject is created under the PDF name before its bytes are added.
                await file.Subject.Create(name, true);
                // document.Save left the position at the end, so it is rewound before the PDF is
                // handed over.
                pdf.Position = 0;
                await file.Subject.Add(pdf);
            }

            // Nothing is persisted until this Save, and Managed stays false in the result.
            await _fileManagement.Save(file);
            return new PreProcessorStageResult { Id = context.Stage.Id, State = StageStatus.Succeeded };
        }

        /// <summary>
        /// Reports success without undoing anything.
        /// </summary>
        public bool Rollback(PreProcessorStageContext context)
        {
            return true;
        }

        private static void toPdf(Stream image, Stream output)
        {
            using (var document = new PdfDocument())
            using (var picture = XImage.FromStream(image))
            {
                var page = document.AddPage();
                // The page size is the image's size in points, which takes its resolution into
                // account. For example, 2550 pixels at 300 dpi gives 612 points.
                page.Width = XUnit.FromPoint(picture.PointWidth);
                page.Height = XUnit.FromPoint(picture.PointHeight);
                using (var graphics = XGraphics.FromPdfPage(page))
                {
                    graphics.DrawImage(picture, 0, 0, picture.PointWidth, picture.PointHeight);
                }

                // False keeps the output stream open, because the caller still reads the PDF from
                // it.
                document.Save(output, false);
            }
        }
    }
}
