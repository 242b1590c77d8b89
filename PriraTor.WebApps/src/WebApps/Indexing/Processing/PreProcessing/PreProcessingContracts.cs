using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Indexing.Domain.PreProcessor;
using PriraTor.WebApps.Metadata;
using Serilog;

namespace PriraTor.WebApps.Indexing.Processing.PreProcessing
{
    /// <summary>
    /// The pre-processing pipelines of the indexing pages, handed in by the site from the page
    /// configuration.
    /// </summary>
    public interface IPreProcessingConfiguration
    {
        /// <summary>
        /// The stages of the page's pipeline in order; empty when the page has none.
        /// </summary>
        IReadOnlyList<IPreProcessorStage> For(string pageId);
    }

    public class PreProcessorStageContext
    {
        public Guid ItemId { get; set; }

        public string PageId { get; set; }

        public IPreProcessorStage Stage { get; set; }
    }

    public class PreProcessorStageResult
    {
        /// <summary>
        /// The stage's id.
        /// </summary>
        public Guid Id { get; set; }

        public StageStatus State { get; set; }

        /// <summary>
        /// The executor has stored the changes it made to the item's file itself.
        /// </summary>
        public bool Managed { get; set; }
    }

    public interface IPreProcessorStageExecutor
    {
        Task<PreProcessorStageResult> Execute(PreProcessorStageContext context, ILogger logger, CancellationToken ct);

        /// <summary>
        /// Undoes what a failed execution left behind; false when it could not.
        /// </summary>
        bool Rollback(PreProcessorStageContext context);
    }

    public interface IPreProcessorStageExecutorFactory
    {
        /// <summary>
        /// The executor of the stage's worker, logging to the given (job) logger.
        /// </summary>
        Task<IPreProcessorStageExecutor> For(Guid stageId, ILogger logger);
    }

    public interface IPreProcessingService
    {
        /// <summary>
        /// Completes a running pre-processing job with the file an outside worker sent back: the
        /// item's file gets the returned content and metadata, and the pipeline goes on.
        /// </summary>
        Task Resume(Guid jobId, Stream stream, string filename, IMetadataCollection metadata, CancellationToken cancellationToken);
    }
}
