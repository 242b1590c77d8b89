/*
 * Drives the processor aggregate that carries an item through one action of its indexing page,
 * then applies that action's outcome to the item. ProcessItemCommand builds the processor from the
 * action's stage ids. StartProcessorCommand starts the processor, marks the item as in processing
 * and, for field-carrying actions, merges the payload's metadata into the item's file. Each
 * ExecuteProcessorStageCommand commits the stage start and runs a ProcessorStageRunner in the
 * background, which reports through FinishProcessorStageCommand. CompleteProcessorCommand and
 * FailProcessorCommand end the processor and settle the item according to the action id.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MediatR;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Processor;
using PriraTor.WebApps.Indexing.Processing.PreProcessing;
using PriraTor.WebApps.Indexing.Processing.Processing;
using PriraTor.WebApps.Metadata.Values;
using Serilog;

namespace PriraTor.WebApps.Indexing.Domain.Commands.Processor
{
    using DomainItem = PriraTor.WebApps.Indexing.Domain.Item.Item;
    using DomainQueue = PriraTor.WebApps.Indexing.Domain.Queue.Queue;
    using DomainProcessor = PriraTor.WebApps.Indexing.Domain.Processor.Processor;

    /// <summary>
    /// Sends an item to an action of its page: a processor is made to run the action's stages;
    /// answers the processor's id.
    /// </summary>
    public class ProcessItemCommand : IRequest<Guid>
    {
        public ProcessItemCommand(Guid itemId, ProcessPayload payload)
        {
            ItemId = itemId;
            // The payload is required; a null one throws when the command is built.
            Payload = payload ?? throw new ArgumentNullException(nameof(payload));
        }

        public Guid ItemId { get; }
        public ProcessPayload Payload { get; }
    }

    /// <summary>
    /// Starts a processor; the index fields its action carries (save, submit, route, exception) are
    /// written into the item's file before the action's stages run.
    /// </summary>
    public class StartProcessorCommand : IRequest
    {
        public StartProcessorCommand(Guid processorId)
        {
            ProcessorId = processorId;
        }

        public Guid ProcessorId { get; }
    }

    /// <summary>
    /// Starts a stage of the processor and runs its executor in the background.
    /// </summary>
    public class ExecuteProcessorStageCommand : IRequest
    {
        public ExecuteProcessorStageCommand(Guid processorId, Guid stageId)
        {
            ProcessorId = processorId;
            StageId = stageId;
        }

        public Guid ProcessorId { get; }
        public Guid StageId { get; }
    }

    public class FinishProcessorStageCommand : IRequest
    {
        public FinishProcessorStageCommand(Guid processorId, Guid stageId, StageStatus outcome, string reason = null)
        {
            ProcessorId = processorId;
            StageId = stageId;
            Outcome = outcome;
            Reason = reason;
        }

        public Guid ProcessorId { get; }
        public Guid StageId { get; }
        public StageStatus Outcome { get; }
        public string Reason { get; }
    }

    /// <summary>
    /// Ends a processor whose stages all ran, and gives the item the outcome of its action: a
    /// deleted item is deleted, a routed one goes to the chosen queue, a saved one (or one a stage
    /// moved to another queue) is back in its queue, any other is complete.
    /// </summary>
    public class CompleteProcessorCommand : IRequest
    {
        public CompleteProcessorCommand(Guid processorId)
        {
            ProcessorId = processorId;
        }

        public Guid ProcessorId { get; }
    }

    /// <summary>
    /// Ends a processor whose stage failed; its item is back in its queue.
    /// </summary>
    public class FailProcessorCommand : IRequest
    {
        public FailProcessorCommand(Guid processorId)
        {
            ProcessorId = processorId;
        }

        public Guid ProcessorId { get; }
    }

    internal class ProcessorCommandHandlers :
        IRequestHandler<ProcessItemCommand, Guid>,
        IRequestHandler<StartProcessorCommand>,
        IRequestHandler<ExecuteProcessorStageCommand>,
        IRequestHandler<FinishProcessorStageCommand>,
        IRequestHandler<CompleteProcessorCommand>,
        IRequestHandler<FailProcessorCommand>
    {
        /// <summary>
        /// Action ids whose payload metadata is merged into the item's file at start; a "delete"
        /// action, for example, writes nothing to the file.
        /// </summary>
        private static readonly string[] FieldActions = { "save", "submit", "route", "exception" };

        private readonly IRepository<IDomainEvent> _repository;
        private readonly IPageManagementService _pageManagement;
        private readonly LocalExecutionCoordinator _coordinator;
        /// <summary>
        /// The file store is committed separately from the event repository's unit of work.
        /// </summary>
        private readonly IFileStorageRepository _files;
        private readonly ILogger _logger = Log.ForContext<ProcessorCommandHandlers>();

        public ProcessorCommandHandlers(IRepository<IDomainEvent> repository, IPageManagementService pageManagement, LocalExecutionCoordinator coordinator, IFileStorageRepository files)
        {
            _repository = repository;
            _pageManagement = pageManagement;
            _coordinator = coordinator;
            _files = files;
        }

        public async Task<Guid> Handle(ProcessItemCommand request, CancellationToken cancellationToken)
        {
            var item = _repository.Get<DomainItem>(request.ItemId) ?? throw new InvalidOperationException($"Item {request.ItemId} does not exist");
            var queue = _repository.Get<DomainQueue>(item.QueueId) ?? throw new InvalidOperationException($"Queue {item.QueueId} does not exist");
            // Unlike pre-processor creation, a queue type with no indexing page is an error here.
            // The requested action must also exist on that page.
            var page = _pageManagement.GetPages().OfType<IIndexingPage>().FirstOrDefault(p => p.QueueTypes.Any(t => t.Id == queue.QueueType))
                       ?? throw new InvalidOperationException($"No indexing page holds queue type {queue.QueueType}");
            var action = page.Actions.FirstOrDefault(a => a.Id == request.Payload.ActionId)
                         ?? throw new InvalidOperationException($"Action {request.Payload.ActionId} is not configured on page {page.Id}");

            // Copies the action's stage ids and stores the payload on the processor for later
            // stages and for applyAction.
            var processor = DomainProcessor.Create(item.Id, page.Id, action.Id, action.Stages.Select(s => s.Id), request.Payload);
            _repository.Add(processor);
            await _repository.UnitOfWork.Commit(cancellationToken);
            return processor.Id;
        }

        public async Task<Unit> Handle(StartProcessorCommand request, CancellationToken cancellationToken)
        {
            var processor = get(request.ProcessorId);
            // The item may no longer exist. The processor still starts, and every step that needs
            // the item is skipped.
            var item = _repository.Get<DomainItem>(processor.ItemId);
            processor.Start();
            // StartProcessing clears IsEnqueued. CompleteProcessorCommand later checks that flag
            // to see whether a stage enqueued the item again.
            item?.StartProcessing(processor.Id);

            // The file is read only when the item exists, the payload has metadata and the action
            // is one of FieldActions. A "delete" action or a payload without metadata leaves the
            // file untouched.
            var file = item != null && processor.Payload?.Metadata != null && FieldActions.Contains(processor.ActionId) ? _files.Get(item.FileId) : null;
            if (file != null)
            {
                // The file store is committed on its own, ahead of the repository's unit of work
                // below.
                file.Metadata.Merge(processor.Payload.Metadata);
                await _files.Commit();
            }

            await _repository.UnitOfWork.Commit(cancellationToken);
            return Unit.Value;
        }

        public async Task<Unit> Handle(ExecuteProcessorStageCommand request, CancellationToken cancellationToken)
        {
            var processor = get(request.ProcessorId);
            // Looks the stage up by page, then action, then stage id. The result is null when the
            // configuration changed, and the runner then records a failure.
            var stage = _pageManagement.GetPages().OfType<IIndexingPage>()
                .Where(p => p.Id == processor.PageId)
                .SelectMany(p => p.Actions)
                .Where(a => a.Id == processor.ActionId)
                .SelectMany(a => a.Stages)
                .FirstOrDefault(s => s.Id == request.StageId);

            // The stage start is committed before the background run, so it is stored before the
            // runner reports back.
            processor.StartStage(request.StageId);
            await _repository.UnitOfWork.Commit(cancellationToken);

            var context = new ProcessorStageContext
            {
                ProcessorId = processor.Id,
                ItemId = processor.ItemId,
                PageId = processor.PageId,
                Stage = stage,
                Payload = processor.Payload
            };
            // Each run gets a fresh coordinator id, and that id is not kept on the processor.
            _coordinator.Run(Guid.NewGuid(), (scope, ct) => new ProcessorStageRunner(scope.Resolve<IProcessorStageExecutorFactory>(), scope.Resolve<IMediator>())
                .Run(request.StageId, context, ct));
            return Unit.Value;
        }

        public async Task<Unit> Handle(FinishProcessorStageCommand request, CancellationToken cancellationToken)
        {
            var processor = get(request.ProcessorId);
            // Only Succeeded completes the stage; any other outcome fails it with the given
            // reason.
            if (request.Outcome == StageStatus.Succeeded)
                processor.CompleteStage(request.StageId);
            else
                processor.FailStage(request.StageId, request.Reason);
            await _repository.UnitOfWork.Commit(cancellationToken);
            return Unit.Value;
        }

        public async Task<Unit> Handle(CompleteProcessorCommand request, CancellationToken cancellationToken)
        {
            var processor = get(request.ProcessorId);
            var item = _repository.Get<DomainItem>(processor.ItemId);
            // The processor is completed even when its item no longer exists; only the item
            // outcome is skipped.
            processor.Complete();

            if (item != null)
                applyAction(processor, item);

            await _repository.UnitOfWork.Commit(cancellationToken);
            return Unit.Value;
        }

        public async Task<Unit> Handle(FailProcessorCommand request, CancellationToken cancellationToken)
        {
            var processor = get(request.ProcessorId);
            var item = _repository.Get<DomainItem>(processor.ItemId);
            processor.Fail();
            // A failed processor puts its item, if it still exists, back in its current queue.
            item?.Enqueue();
            await _repository.UnitOfWork.Commit(cancellationToken);
            return Unit.Value;
        }

        private void applyAction(DomainProcessor processor, DomainItem item)
        {
            // Deleting, saving and routing are settled here and return early. Every other action
            // id falls through to the completion check below.
            switch (processor.ActionId)
            {
                case "delete":
                    item.Delete(processor.Id);
                    return;
                case "save":
                    item.Enqueue();
                    return;
                case "route":
                    // Reads the target queue id from the "route.targetQueue" entry. When that
                    // entry is not a SingleMetadataItem, target is null and the TryParse below
                    // fails.
                    var target = (processor.Payload?.Metadata?["route.targetQueue"] as SingleMetadataItem)?.Value;
                    // Routing needs an id that parses and a queue that exists; otherwise a warning
                    // is logged and the item is enqueued in its current queue.
                    if (Guid.TryParse(target, out var targetQueue) && _repository.Get<DomainQueue>(targetQueue) != null)
                    {
                        // MoveTo drops any claim and does nothing for the item's own queue, so
                        // routing to the same queue only re-enqueues the item.
                        item.MoveTo(targetQueue, processor.Payload?.User);
                        item.Enqueue();
                        return;
                    }

                    _logger.Warning("Processor {processorId} routes item {itemId} to no known queue ({target})", processor.Id, item.Id, target);
                    item.Enqueue();
                    return;
            }

            // A stage that moved the item into another page's queue has enqueued it there, where
            // it stays at work.
            if (item.IsEnqueued)
                return;

            // Reached for "submit", "exception" and any other id when no stage enqueued the item.
            // For example, a "submit" action whose stages did not re-enqueue the item still has
            // IsEnqueued cleared from StartProcessing, so the item completes.
            item.Complete(processor.Id);
        }

        private DomainProcessor get(Guid id) =>
            _repository.Get<DomainProcessor>(id) ?? throw new InvalidOperationException($"Processor {id} does not exist");
    }

    /// <summary>
    /// Runs one processor stage with the executor registered for its configuration type and
    /// records how it ended.
    /// </summary>
    internal class ProcessorStageRunner
    {
        private readonly IProcessorStageExecutorFactory _factory;
        private readonly IMediator _mediator;
        private readonly ILogger _logger = Log.ForContext<ProcessorStageRunner>();

        public ProcessorStageRunner(IProcessorStageExecutorFactory factory, IMediator mediator)
        {
            _factory = factory;
            _mediator = mediator;
        }

        public async Task Run(Guid stageId, ProcessorStageContext context, CancellationToken ct)
        {
            StageStatus outcome;
            string reason = null;
            IProcessorStageExecutor executor = null;
            try
            {
                // A stage that disappeared from configuration goes through the failure path below.
                if (context.Stage == null)
                    throw new InvalidOperationException("The stage is no longer configured on the page's action");

                // A factory that finds no executor makes the stage fail without a rollback, since
                // executor stays null.
                executor = _factory.For(context.Stage) ?? throw new InvalidOperationException($"No executor runs {context.Stage.GetType().Name} stages");
                var result = await executor.Execute(context, ct);
                // Only Succeeded counts; a Skipped or any other result is recorded as Failed.
                outcome = result.State == StageStatus.Succeeded ? StageStatus.Succeeded : StageStatus.Failed;
            }
            catch (Exception ex)
            {
                // Every exception, cancellation included, ends up here and is recorded as Failed.
                _logger.Error(ex, "Stage {stageId} of processor {processorId} failed", stageId, context.ProcessorId);
                outcome = StageStatus.Failed;
                reason = ex.Message;
                if (executor != null && !executor.Rollback(context))
                    _logger.Warning("Stage {stageId} of processor {processorId} could not be rolled back", stageId, context.ProcessorId);
            }

            // The outcome is sent with CancellationToken.None so the stage token cannot stop it
            // being recorded.
            await _mediator.Send(new FinishProcessorStageCommand(context.ProcessorId, stageId, outcome, reason), CancellationToken.None);
        }
    }
}
