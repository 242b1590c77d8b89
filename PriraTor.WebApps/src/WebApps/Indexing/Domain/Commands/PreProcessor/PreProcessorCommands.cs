/*
 * Turns MediatR requests into changes of the event-sourced pre-processor aggregate. Each handler
 * loads the aggregate from the repository, calls one domain method and commits the unit of work.
 * Creation reads the item's queue and the stages configured for that queue's indexing page.
 * Execution first commits a started job, then hands a PreProcessorStageRunner to the
 * LocalExecutionCoordinator, which runs it with services from its own Autofac scope. The runner
 * reports back by sending FinishPreProcessorStageCommand through the mediator, so a stage's end is
 * recorded as a separate request. Skip and cancel stop the coordinator's running job before they
 * change the aggregate.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MediatR;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.Indexing.Domain.PreProcessor;
using PriraTor.WebApps.Indexing.Processing.PreProcessing;
using Serilog;

namespace PriraTor.WebApps.Indexing.Domain.Commands.PreProcessor
{
    using DomainItem = PriraTor.WebApps.Indexing.Domain.Item.Item;
    using DomainQueue = PriraTor.WebApps.Indexing.Domain.Queue.Queue;
    using DomainPreProcessor = PriraTor.WebApps.Indexing.Domain.PreProcessor.PreProcessor;

    /// <summary>
    /// Makes the pre-processor of an item with the pipeline of the page its queue belongs to;
    /// answers the pre-processor's id.
    /// </summary>
    public class CreatePreProcessorCommand : IRequest<Guid>
    {
        public CreatePreProcessorCommand(Guid itemId)
        {
            ItemId = itemId;
        }

        public Guid ItemId { get; }
    }

    /// <summary>
    /// Asks the pre-processor to queue one of its stages; the handler calls QueueStage and commits.
    /// </summary>
    public class QueuePreProcessorStageCommand : IRequest
    {
        public QueuePreProcessorStageCommand(Guid preProcessorId, Guid stageId)
        {
            PreProcessorId = preProcessorId;
            StageId = stageId;
        }

        public Guid PreProcessorId { get; }
        public Guid StageId { get; }
    }

    /// <summary>
    /// Starts a job of the stage and runs the stage's executor in the background.
    /// </summary>
    public class ExecutePreProcessorStageCommand : IRequest
    {
        public ExecutePreProcessorStageCommand(Guid preProcessorId, Guid stageId)
        {
            PreProcessorId = preProcessorId;
            StageId = stageId;
        }

        public Guid PreProcessorId { get; }
        public Guid StageId { get; }
    }

    /// <summary>
    /// Records how a job of a stage ended.
    /// </summary>
    public class FinishPreProcessorStageCommand : IRequest
    {
        /// <summary>
        /// Reason is optional; the runner passes the exception message when a stage throws and null
        /// otherwise.
        /// </summary>
        public FinishPreProcessorStageCommand(Guid preProcessorId, Guid stageId, Guid jobId, StageStatus outcome, string reason = null)
        {
            PreProcessorId = preProcessorId;
            StageId = stageId;
            JobId = jobId;
            Outcome = outcome;
            Reason = reason;
        }

        public Guid PreProcessorId { get; }
        public Guid StageId { get; }
        public Guid JobId { get; }
        public StageStatus Outcome { get; }
        public string Reason { get; }
    }

    /// <summary>
    /// The handler calls Retry on the pre-processor for this stage and commits.
    /// </summary>
    public class RetryPreProcessorCommand : IRequest
    {
        public RetryPreProcessorCommand(Guid preProcessorId, Guid stageId)
        {
            PreProcessorId = preProcessorId;
            StageId = stageId;
        }

        public Guid PreProcessorId { get; }
        public Guid StageId { get; }
    }

    /// <summary>
    /// Passes over the stage the pre-processor stopped at and goes on with the next.
    /// </summary>
    public class SkipPreProcessorCommand : IRequest
    {
        public SkipPreProcessorCommand(Guid preProcessorId)
        {
            PreProcessorId = preProcessorId;
        }

        public Guid PreProcessorId { get; }
    }

    /// <summary>
    /// Stops the pre-processor's running stage.
    /// </summary>
    public class CancelRunningStageCommand : IRequest
    {
        public CancelRunningStageCommand(Guid preProcessorId)
        {
            PreProcessorId = preProcessorId;
        }

        public Guid PreProcessorId { get; }
    }

    internal class PreProcessorCommandHandlers :
        IRequestHandler<CreatePreProcessorCommand, Guid>,
        IRequestHandler<QueuePreProcessorStageCommand>,
        IRequestHandler<ExecutePreProcessorStageCommand>,
        IRequestHandler<FinishPreProcessorStageCommand>,
        IRequestHandler<RetryPreProcessorCommand>,
        IRequestHandler<SkipPreProcessorCommand>,
        IRequestHandler<CancelRunningStageCommand>
    {
        private readonly IRepository<IDomainEvent> _repository;
        private readonly IPageManagementService _pageManagement;
        /// <summary>
        /// Supplies the stages of an indexing page by page id. It is read when the pre-processor is
        /// created and read again when a stage executes, so a stage removed in between is found
        /// missing at execution.
        /// </summary>
        private readonly IPreProcessingConfiguration _configuration;
        /// <summary>
        /// Runs stage jobs in the background under an id and cancels them by that id.
        /// </summary>
        private readonly LocalExecutionCoordinator _coordinator;
        private readonly ILogger _logger = Log.ForContext<PreProcessorCommandHandlers>();

        public PreProcessorCommandHandlers(IRepository<IDomainEvent> repository, IPageManagementService pageManagement, IPreProcessingConfiguration configuration, LocalExecutionCoordinator coordinator)
        {
            _repository = repository;
            _pageManagement = pageManagement;
            _configuration = configuration;
            _coordinator = coordinator;
        }

        public async Task<Guid> Handle(CreatePreProcessorCommand request, CancellationToken cancellationToken)
        {
            // Both the item and its queue must exist; otherwise nothing is created.
            var item = _repository.Get<DomainItem>(request.ItemId) ?? throw new InvalidOperationException($"Item {request.ItemId} does not exist");
            var queue = _repository.Get<DomainQueue>(item.QueueId) ?? throw new InvalidOperationException($"Queue {item.QueueId} does not exist");
            // A queue type that no indexing page lists gives an empty stage list, so the
            // pre-processor is created with no stages instead of failing.
            var page = pageOf(queue.QueueType);
            var stages = page == null ? new IPreProcessorStage[0] : _configuration.For(page.Id);

            // Only the stage ids are stored; the stage objects are looked up again from
            // configuration when a stage executes.
            var preProcessor = DomainPreProcessor.Create(item.Id, queue.QueueType, stages.Select(s => s.Id));
            _repository.Add(preProcessor);
            // The commit comes before the id is returned, so the caller gets the id of a stored
            // aggregate.
            await _repository.UnitOfWork.Commit(cancellationToken);
            return preProcessor.Id;
        }

        public Task<Unit> Handle(QueuePreProcessorStageCommand request, CancellationToken cancellationToken) =>
            change(request.PreProcessorId, p => p.QueueStage(request.StageId), cancellationToken);

        public async Task<Unit> Handle(ExecutePreProcessorStageCommand request, CancellationToken cancellationToken)
        {
            var preProcessor = get(request.PreProcessorId);
            // Unlike creation, a missing page is an error here, because the stage must be read
            // from that page's configuration.
            var page = pageOf(preProcessor.QueueTypeId) ?? throw new InvalidOperationException($"No indexing page holds queue type {preProcessor.QueueTypeId}");
            // Null when the stage is no longer configured. The job still starts, and the runner
            // records it as failed with that reason.
            var stage = _configuration.For(page.Id).FirstOrDefault(s => s.Id == request.StageId);

            // The job is started on the aggregate and committed before the background run begins,
            // so the started job is stored before the runner can report its end.
            var jobId = preProcessor.StartStage(request.StageId);
            await _repository.UnitOfWork.Commit(cancellationToken);

            var context = new PreProcessorStageContext { ItemId = preProcessor.ItemId, PageId = page.Id, Stage = stage };
            // The runner and its services are resolved from the scope the coordinator passes in,
            // not from this request. The handler returns as soon as the job is handed over and
            // does not wait for the stage.
            _coordinator.Run(jobId, (scope, ct) => new PreProcessorStageRunner(
                    scope.Resolve<IPreProcessorStageExecutorFactory>(),
                    scope.Resolve<Indexing.IJobLoggerFactory>(),
                    scope.Resolve<IMediator>())
                .Run(preProcessor.Id, request.StageId, jobId, context, ct));

            return Unit.Value;
        }

        public Task<Unit> Handle(FinishPreProcessorStageCommand request, CancellationToken cancellationToken) =>
            change(request.PreProcessorId, p => p.Finish(request.StageId, request.JobId, request.Outcome, request.Reason), cancellationToken);

        public Task<Unit> Handle(RetryPreProcessorCommand request, CancellationToken cancellationToken) =>
            change(request.PreProcessorId, p => p.Retry(request.StageId), cancellationToken);

        public Task<Unit> Handle(SkipPreProcessorCommand request, CancellationToken cancellationToken) =>
            change(request.PreProcessorId, p =>
            {
                // Cancels the coordinator's job before skipping; when there is no current job,
                // only Skip runs.
                if (p.CurrentJob != null)
                    _coordinator.Cancel(p.CurrentJob.Value);
                p.Skip();
            }, cancellationToken);

        public Task<Unit> Handle(CancelRunningStageCommand request, CancellationToken cancellationToken) =>
            change(request.PreProcessorId, p =>
            {
                // The background job is cancelled first, then the aggregate records the
                // cancellation.
                if (p.CurrentJob != null)
                    _coordinator.Cancel(p.CurrentJob.Value);
                p.Cancel();
            }, cancellationToken);

        /// <summary>
        /// Returns the first indexing page that lists the queue type, or null when no page does.
        /// </summary>
        private IIndexingPage pageOf(Guid queueTypeId) =>
            _pageManagement.GetPages().OfType<IIndexingPage>().FirstOrDefault(p => p.QueueTypes.Any(t => t.Id == queueTypeId));

        private DomainPreProcessor get(Guid id) =>
            _repository.Get<DomainPreProcessor>(id) ?? throw new InvalidOperationException($"Pre-processor {id} does not exist");

        /// <summary>
        /// Loads the aggregate or throws, applies the change, then commits. If the change throws,
        /// nothing is committed.
        /// </summary>
        private async Task<Unit> change(Guid id, Action<DomainPreProcessor> change, CancellationToken cancellationToken)
        {
            change(get(id));
            await _repository.UnitOfWork.Commit(cancellationToken);
            return Unit.Value;
        }
    }

    /// <summary>
    /// Runs one job of a pre-processor stage with the executor of its worker, logging to the job's
    /// log, and records how it ended. A cancelled job records nothing: the cancellation already did.
    /// </summary>
    internal class PreProcessorStageRunner
    {
        private readonly IPreProcessorStageExecutorFactory _factory;
        private readonly Indexing.IJobLoggerFactory _loggers;
        private readonly IMediator _mediator;

        public PreProcessorStageRunner(IPreProcessorStageExecutorFactory factory, Indexing.IJobLoggerFactory loggers, IMediator mediator)
        {
            _factory = factory;
            _loggers = loggers;
            _mediator = mediator;
        }

        public async Task Run(Guid preProcessorId, Guid stageId, Guid jobId, PreProcessorStageContext context, CancellationToken ct)
        {
            // Assigned on every path that reaches Send; the cancellation path returns before Send.
            StageStatus outcome;
            string reason = null;

            // The job logger is disposed when this block ends, before the finish command is sent.
            using (var logger = _loggers.Create(jobId))
            {
                IPreProcessorStageExecutor executor = null;
                try
                {
                    // Stage is null when ExecutePreProcessorStageCommand found it no longer
                    // configured. Throwing sends the job through the failure path below.
                    if (context.Stage == null)
                        throw new InvalidOperationException("The stage is no longer configured on the page");

                    logger.Information("Running stage {stageId} ({worker}) for item {itemId}", stageId, context.Stage.Worker, context.ItemId);
                    executor = await _factory.For(context.Stage.Id, logger);
                    var result = await executor.Execute(context, logger, ct);
                    // Skipped and Succeeded pass through unchanged; any other state the executor
                    // returns is recorded as Failed.
                    outcome = result.State == StageStatus.Skipped ? StageStatus.Skipped : result.State == StageStatus.Succeeded ? StageStatus.Succeeded : StageStatus.Failed;
                    logger.Information("Stage {stageId} ended {outcome}", stageId, outcome);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    logger.Warning("Stage {stageId} was cancelled", stageId);
                    return;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Stage {stageId} failed", stageId);
                    outcome = StageStatus.Failed;
                    reason = ex.Message;
                    // Rollback is tried only when the factory produced an executor. A false result
                    // is only logged; the outcome stays Failed.
                    if (executor != null && !executor.Rollback(context))
                        logger.Warning("Stage {stageId} could not be rolled back", stageId);
                }
            }

            // CancellationToken.None keeps the job's token from stopping the outcome being
            // recorded. The Finish handler above then loads the aggregate, calls Finish and
            // commits.
            await _mediator.Send(new FinishPreProcessorStageCommand(preProcessorId, stageId, jobId, outcome, reason), CancellationToken.None);
        }
    }
}
