/*
 * Decides whether running a processor should use up indexing quota, and asks the quota facade to
 * process it when it should. Handle reads the processor's stages from the read context. It matches
 * each stage by id against the stage configurations from every indexing page's actions. It stops
 * at the first match that is a server, export-file or upload stage.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using MediatR;
using Serilog;
using PriraTor.WebApps.Indexing.Throughput;
using PriraTor.WebApps.Indexing.ReadModel;
using System.Collections.Generic;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using Microsoft.EntityFrameworkCore;

namespace PriraTor.WebApps.Indexing.ProcessManagers.Processing.Requests.Handlers
{
    public class ConsumeProcessorIndexingQuotaRequestHandler : IRequestHandler<ConsumeProcessorIndexingQuotaRequest, Unit>
    {
        private readonly IPageManagementService _pageManagement;
        private readonly IndexingReadContext _read;
        private readonly ILogger _logger;
        private readonly IQuotaFacade _quotaService;

        public ConsumeProcessorIndexingQuotaRequestHandler(IPageManagementService pageManagement, IndexingReadContext read, ILogger logger, IQuotaFacade quotaService)
        {
            _pageManagement = pageManagement;
            _read = read;
            _logger = logger;
            _quotaService = quotaService;
        }

        public async Task<Unit> Handle(ConsumeProcessorIndexingQuotaRequest request, CancellationToken cancellationToken)
        {
            // Flattens the stages of the matching processor into one list; an unknown id or a
            // processor without stages gives an empty list, and then no quota is consumed.
            var stages = await _read.Processors
                                    .Where(p => p.Id == request.ProcessorId)
                                    .SelectMany(dto => dto.Stages)
                                    .ToListAsync(cancellationToken);

            if (await consumesQuota(stages))
            {
                await consumeQuota(request.ProcessorId, cancellationToken);
            }

            return Unit.Value;
        }

        private async Task consumeQuota(Guid requestProcessorId, CancellationToken cancellationToken)
        {
            await _quotaService.Process(requestProcessorId, cancellationToken);
        }

        private Task<bool> consumesQuota(IEnumerable<ProcessorStageDto> stages)
        {
            // Gathers the configured stages of all indexing pages once per call, so each stage of
            // the processor is looked up in this list instead of walking the pages again.
            var configuredStages = _pageManagement.GetPages()
                                                  .OfType<IIndexingPage>()
                                                  .SelectMany(page => page.Actions.SelectMany(configuration => configuration.Stages))
                                                  .ToList();

            foreach (var stage in stages)
            {
                // FirstOrDefault keeps the first configuration with this id, so later
                // configurations that reuse the same id are ignored.
                var stageConfiguration = configuredStages.FirstOrDefault(processorStage => processorStage.Id == stage.StageId);
                if (stageConfiguration == null)
                {
                    // A stage with no configuration is logged and skipped; the remaining stages
                    // are still checked.
                    _logger.Warning("Failed to find correlating stage");
                    continue;
                }

                if (!stageConsumesQuota(stageConfiguration)) continue;

                // Returning at the first qualifying stage means quota is processed at most once
                // per request, even when several stages qualify.
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        private bool stageConsumesQuota(IProcessorStage stageConfiguration)
        {
            // The is checks also accept types derived from these three, and every other stage type
            // returns false.
            if (stageConfiguration is PriraTorServerStage || 
                stageConfiguration is ExportFileProcessorStage ||
                stageConfiguration is UploadProcessorStage)
            {
                return true;
            }

            return false;
        }
    }
}
