/*
 * Resumes a pre-processing job that handed its item's file out for work. It loads the job with its
 * stage, pre-processor, item and file, and only a Running job may resume. The stored file's
 * content is replaced by the returned stream and any returned metadata is merged in. The file is
 * committed, and only then is the stage reported as succeeded.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Commands.PreProcessor;
using PriraTor.WebApps.Indexing.Domain.PreProcessor;
using PriraTor.WebApps.Indexing.Processing.PreProcessing;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Metadata;
using Serilog;

namespace PriraTor.WebApps.Indexing.Services
{
    public class PreProcessingService : IPreProcessingService
    {
        private readonly IndexingReadContext _read;
        private readonly IFileStorageRepository _files;
        private readonly IMediator _mediator;
        private readonly ILogger _logger = Log.ForContext<PreProcessingService>();

        public PreProcessingService(IndexingReadContext read, IFileStorageRepository files, IMediator mediator)
        {
            _read = read;
            _files = files;
            _mediator = mediator;
        }

        public async Task Resume(Guid jobId, Stream stream, string filename, IMetadataCollection metadata, CancellationToken cancellationToken)
        {
            // The include chain loads everything from the job down to the file in one query, so
            // the navigations used below are populated.
            var job = await _read.Set<PreProcessorJobDto>()
                          .Include(j => j.Stage).ThenInclude(s => s.PreProcessor).ThenInclude(p => p.Item).ThenInclude(i => i.File)
                          .FirstOrDefaultAsync(j => j.Id == jobId, cancellationToken)
                      ?? throw new InvalidOperationException($"Pre-processing job {jobId} does not exist");
            // A job in any other status, such as Succeeded or Cancelled, is refused before the
            // file is touched.
            if (job.Status != JobStatus.Running)
                throw new InvalidOperationException($"Pre-processing job {jobId} is not running");

            var file = _files.Get(job.Stage.PreProcessor.Item.File.Id) ?? throw new InvalidOperationException($"File of job {jobId} does not exist");
            _logger.Debug("Resuming job {jobId} with returned file {filename}", jobId, filename);

            // Any existing content is removed before the subject is created anew, so the returned
            // stream replaces the old content rather than adding to it.
            if (file.Subject.Exists)
                await file.Subject.Remove();
            // A blank filename keeps the current name. Otherwise only the final name part is kept,
            // so "out/scan.pdf" becomes "scan.pdf".
            await file.Subject.Create(string.IsNullOrWhiteSpace(filename) ? file.Subject.Name : Path.GetFileName(filename), true);
            await file.Subject.Add(stream);
            // Returned metadata is merged into the existing metadata. With null metadata, the
            // existing metadata stays as it is.
            if (metadata != null)
                file.Metadata.Merge(metadata);
            await _files.Save(file);
            // The file is saved and committed before the stage is finished. If the command below
            // fails, the new content is already stored.
            await _files.Commit();

            await _mediator.Send(new FinishPreProcessorStageCommand(job.Stage.PreProcessor.Id, job.Stage.StageId, jobId, StageStatus.Succeeded), cancellationToken);
        }
    }
}
