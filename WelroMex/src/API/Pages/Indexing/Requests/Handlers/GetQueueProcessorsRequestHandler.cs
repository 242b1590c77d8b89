/*
 * Serves a paged list of the processors in one queue. Handle clamps the paging values and sends a
 * ProcessorsQuery through MediatR with items included, then maps the result into response models.
 * In the mapping, each processor is joined to its item summary by item id, and its stages are
 * copied across.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Pages.Indexing.Models;
using MediatR;
using Serilog;
using Serilog.Context;
using IQueueProcessorsQuery = PriraTor.WebApps.Indexing.Queries.ProcessorsQuery;

namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    public class GetQueueProcessorsRequestHandler :
        IRequestHandler<GetQueueProcessorsRequest, GetQueueProcessorsResponse>
    {
        private readonly IMediator _mediator;

        private readonly ILogger _logger = Log.ForContext<GetQueueProcessorsRequestHandler>();

        public GetQueueProcessorsRequestHandler(IMediator mediator)
        {
            _mediator = mediator;
        }

        public async Task<GetQueueProcessorsResponse> Handle(GetQueueProcessorsRequest request,
            CancellationToken cancellationToken)
        {
            var result = await executeQuery(request, cancellationToken);

            return buildResponse(result);
        }

        private async Task<IQueueProcessorsQuery.Result> executeQuery(GetQueueProcessorsRequest request,
            CancellationToken cancellationToken)
        {
            // A missing limit becomes 100, and any other value is clamped to the range 0 to 100.
            // For example, 250 becomes 100 and -5 becomes 0.
            var limit = request.Query?.Limit == null
                ? 100
                : Math.Max(0, Math.Min(100, (int) request.Query.Limit));

            // A missing or negative offset becomes 0. There is no upper bound.
            var offset = request.Query?.Offset == null
                ? 0
                : Math.Max(0, (int) request.Query.Offset);

            _logger.Debug("Dispatching query for processors, with limit on queue {queueId}", request.QueueId);
            return await _mediator.Send(new global::PriraTor.WebApps.Indexing.Queries.ProcessorsQuery
            {
                QueueId = request.QueueId,
                Limit = limit,
                Offset = offset,
                Status = request.Query?.Status,
                Before = request.Query?.Before,
                After = request.Query?.After,

                IncludeItems = true
            }, cancellationToken);
        }

        private GetQueueProcessorsResponse buildResponse(IQueueProcessorsQuery.Result results)
        {
            // A null Items list becomes an empty map, so every processor then gets a null Item.
            // ToDictionary throws if two items share an id.
            var itemMap = results.Items?.ToDictionary(i => i.Id, i => i) ??
                          new System.Collections.Generic.Dictionary<Guid, PriraTor.WebApps.Indexing.Queries.IItem>();
                
            // A processor whose ItemId has no match in the map gets a null Item rather than
            // failing. Its stages are copied one by one into an array.
            var processors = results.Processors.Select(p =>
                new ItemProcessor
                {
                    Id = p.Id,
                    Finished = p.Finished,
                    Status = p.Status,
                    Started = p.Started,
                    Item = itemMap.TryGetValue(p.ItemId, out var item) ? mapItem(item) : null,
                    Stages = p.Stages.Select(stageDto =>
                        new ItemProcessorStage
                        {
                            Id = stageDto.Id,
                            StageId = stageDto.StageId,
                            Status = stageDto.Status,
                            Started = stageDto.Started,
                            Finished = stageDto.Finished
                        }).ToArray()
                }).ToArray();

            // Total, Offset and Limit are taken from the query result, not from the values clamped
            // in executeQuery.
            return new GetQueueProcessorsResponse
            {
                Processors = processors,
                Total = results.Total,
                Offset = results.Offset,
                Limit = results.Limit
            };
        }

        /// <summary>
        /// Only the item's Id and Name are carried into the summary.
        /// </summary>
        private ItemSummary mapItem(PriraTor.WebApps.Indexing.Queries.IItem value)
        {
            return new ItemSummary
            {
                Id = value.Id,
                Name = value.Name
            };
        }
    }
}
