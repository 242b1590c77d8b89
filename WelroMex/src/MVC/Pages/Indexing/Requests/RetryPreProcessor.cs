/*
 * Retries one stage of an indexing pre-processor and reports where the user should be sent
 * afterwards. The guard finds the queue of the processor's item and authorizes the current thread
 * principal to view that queue. It also requires at least one stage that is Completed or Failed. A
 * single stage is then chosen, with Failed stages taking priority over Completed ones, and a
 * RetryPreProcessorCommand is sent through the mediator. The handler finishes by reading the queue
 * again and finding the indexing page whose queue types include that queue's type. It returns the
 * page id and the queue id.
 */
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Indexing.Domain.Commands.PreProcessor;
using PriraTor.WebApps.Indexing.ReadModel;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.MVC.Pages.Indexing.Requests
{
    public static class RetryPreProcessor
    {
        public class Request : IRequest<(string pageId, string queueId)>
        {
            public Guid ProcessorId { get; }

            public Request(Guid processorId)
            {
                ProcessorId = processorId;
            }
        }

        public class Handler : IRequestHandler<Request, (string pageId, string queueId)>
        {
            private readonly IPermissionsService _permissions;
            /// <summary>
            /// An Entity Framework read context; every query against it runs in the database when
            /// it is awaited or enumerated.
            /// </summary>
            private readonly IndexingReadContext _readModel;
            private readonly IMediator _mediator;
            private readonly IPageManagementService _pageManagement;

            public Handler(IPermissionsService permissions, IndexingReadContext readModel, IMediator mediator, IPageManagementService pageManagement)
            {
                _permissions = permissions;
                _readModel = readModel;
                _mediator = mediator;
                _pageManagement = pageManagement;
            }

            public async Task<(string pageId, string queueId)> Handle(Request request, CancellationToken cancellationToken)
            {
                await guard(request);

                await findAndRetryFailedStage(request, cancellationToken);

                await waitForRestarted();

                return await getReturn(request);
            }

            private async Task guard(Request request)
            {
                // This is a deferred query that is not run here: the queue lookup and the stage
                // check below each send their own query built on it.
                var preProcessors = _readModel.PreProcessors.Where(pp => pp.Id == request.ProcessorId);

                var queue = await preProcessors.Select(pp => pp.Item.Queue)
                    .FirstOrDefaultAsync();

                if (queue == null)
                {
                    throw new InvalidOperationException("Cannot find appropriate queue");
                }

                // The request carries only the processor id, so the authorized user comes from
                // Thread.CurrentPrincipal.
                if (!_permissions.Authorize(Thread.CurrentPrincipal, IndexingResource.ForQueue(queue.Id),
                    "http://webapps.prirator.com/authorization/operations/indexing/queue#view"))
                {
                    throw new InvalidOperationException();
                }

                // Any runs synchronously against the database and is true if even one stage of the
                // processor is Completed or Failed.
                var hasRetryableStage = preProcessors
                    .SelectMany(pp => pp.Stages)
                    .Any(dto => dto.Status == PreProcessorStageStatus.Completed || dto.Status == PreProcessorStageStatus.Failed);

                if (!hasRetryableStage)
                {
                    throw new InvalidOperationException();
                }
            }

            private async Task findAndRetryFailedStage(Request request, CancellationToken ct)
            {
                // Include loads each stage's PreProcessor, which is needed to read
                // failedStage.PreProcessor.Id when the command is built.
                var failedStage = await _readModel.PreProcessors
                    .Where(p => p.Id == request.ProcessorId)
                    .SelectMany(s => s.Stages)
                    .Include(pp => pp.PreProcessor)
                    .Where(s => s.Status == PreProcessorStageStatus.Failed || s.Status == PreProcessorStageStatus.Completed)
                    .OrderBy(s => s.Status == PreProcessorStageStatus.Failed ? 0 : 1)
                    .FirstOrDefaultAsync(ct);

                // The guard's check ran as a separate query, so this null case covers stages whose
                // status changed in between.
                if (failedStage == null)
                {
                    throw new InvalidOperationException();
                }

                await _mediator.Send(new RetryPreProcessorCommand(failedStage.PreProcessor.Id, failedStage.StageId), ct);
            }

            private Task waitForRestarted()
            {
                return Task.CompletedTask;
            }

            private async Task<(string pageId, string queueId)> getReturn(Request request)
            {
                var queue = await _readModel.PreProcessors.Where(dto => dto.Id == request.ProcessorId).Select(dto => dto.Item.Queue).FirstOrDefaultAsync();

                // The page is found by queue type rather than queue id: the first indexing page
                // listing the queue's TypeId among its QueueTypes is used.
                var page = _pageManagement.GetPages().OfType<IIndexingPage>().FirstOrDefault(p => p.QueueTypes.Any(t => t.Id == queue.TypeId));

                if (queue == null || page == null)
                {
                    throw new InvalidOperationException();
                }

                // The queue id is formatted with "D" into the hyphenated Guid form.
                return (page.Id, queue.Id.ToString("D"));
            }
        }
    }
}
