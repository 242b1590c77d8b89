/*
 * Chooses the executor that runs a pre-processing stage. For finds the stage by id among the
 * pre-processors of all indexing pages and reads its Worker name. It resolves the executor type
 * mapped to that name from the Autofac lifetime scope and hands it the caller's logger. A worker
 * name outside the known set throws InvalidOperationException, and so does a stage id that matches
 * nothing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Indexing.Processing.PreProcessing;
using Serilog;

namespace WelroMex.Indexing.PreProcessing.Executors
{
    public class DefaultPreProcessorStageExecutorFactory : IPreProcessorStageExecutorFactory
    {
        private readonly ILifetimeScope _scope;
        private readonly IPageManagementService _pageService;

        public DefaultPreProcessorStageExecutorFactory(ILifetimeScope scope, IPageManagementService pageService)
        {
            _scope = scope;
            _pageService = pageService;
        }

        public async Task<IPreProcessorStageExecutor> For(Guid stageId, ILogger logger)
        {
            logger.Debug("Searching for executor for {stageId}", stageId);
            var worker = await getWorker(stageId);
            logger.Debug("Found executor {worker}", worker);

            // Passing the logger as a TypedParameter makes Autofac use this caller's logger for
            // any ILogger constructor argument of the resolved executor.
            var loggerParameter = new TypedParameter(typeof(ILogger), logger);
            switch (worker)
            {
                case "PriraTor.WebApps.FileConversion":
                    return _scope.Resolve<FileConversionStageExecutor>(loggerParameter);
                case "PriraTor.WebApps.PriraTorServer":
                    return _scope.Resolve<PriraTorPreProcessingStageExecutor>(loggerParameter);
                case "PriraTor.WebApps.OCR":
                    return _scope.Resolve<PriraTor.WebApps.Indexing.PreProcessor.OCR.OcrStageExecutor>(loggerParameter);
            }

            // Reached for any worker name not matched above. That includes null, which getWorker
            // returns when no stage has the given id.
            logger.Warning("Failed to initiate worker {worker}. Not available using the default executor", worker);
            throw new InvalidOperationException($"Worker is not available for stage {stageId} : {worker}");
        }

        /// <summary>
        /// The lookup is synchronous and wrapped in a completed task. If several pages list a stage
        /// with the same id, the first one in page order decides the worker.
        /// </summary>
        private Task<string?> getWorker(Guid stageId)
        {
            return Task.FromResult(_pageService
                .GetPages()
                .OfType<IIndexingPage>()
                .SelectMany(page => page.PreProcessors)
                .FirstOrDefault(p => p.Id == stageId)
                ?.Worker);
        }
    }
}
