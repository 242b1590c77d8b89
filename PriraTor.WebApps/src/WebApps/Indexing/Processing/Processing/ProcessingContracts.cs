using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Processor;

namespace PriraTor.WebApps.Indexing.Processing.Processing
{
    public class ProcessorStageContext
    {
        public Guid ProcessorId { get; set; }

        public Guid ItemId { get; set; }

        public string PageId { get; set; }

        public IProcessorStage Stage { get; set; }

        public ProcessPayload Payload { get; set; }
    }

    public class ProcessorStageResult
    {
        /// <summary>
        /// The stage's id.
        /// </summary>
        public Guid Id { get; set; }

        public StageStatus State { get; set; }
    }

    public interface IProcessorStageExecutor
    {
        Task<ProcessorStageResult> Execute(ProcessorStageContext context, CancellationToken ct);

        /// <summary>
        /// Undoes what a failed execution left behind; false when it could not.
        /// </summary>
        bool Rollback(ProcessorStageContext context);
    }

    /// <summary>
    /// Runs processor stages of one configuration type.
    /// </summary>
    public interface IProcessorStageExecutor<TStage> : IProcessorStageExecutor where TStage : IProcessorStage
    {
    }

    public interface IProcessorStageExecutorFactory
    {
        /// <summary>
        /// The executor registered for the stage's configuration type; null when there is none.
        /// </summary>
        IProcessorStageExecutor For(IProcessorStage stage);
    }

    /// <summary>
    /// Writes an item's metadata as an output file beside the item's file.
    /// </summary>
    public interface IIndexingMetadataOutputStrategy
    {
        void Write(IFile file, IIndexingPage page, ProcessorStageContext context, Stream output);
    }
}
