/*
 * Takes an uploaded stream with a filename, metadata and target, validates it, and turns it into
 * an indexing item. The target fields are tried in a fixed order: stage, queue, queue type, then
 * page. A stage resumes a paused pre-processing job with the new content and returns the item that
 * owns the job. The other targets resolve to a queue, check it exists, and store the file. The
 * file goes through the capture subsystem when the principal carries a capture device claim,
 * otherwise through the filesystem. An item and a pre-processor are then created for it. Before
 * returning, the handler polls the read model so the returned item id can be queried straight
 * away.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Shared.Metadata.Models;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Commands.Item;
using PriraTor.WebApps.Indexing.Domain.Commands.PreProcessor;
using PriraTor.WebApps.Indexing.Processing.PreProcessing;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.Services;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Mapping;
using PriraTor.WebApps.Util;
using WelroMex.API.Pages.Indexing.Models;
using WelroMex.Util.Polly;
using Microsoft.EntityFrameworkCore;
using FluentValidation;
using FluentValidation.Validators;
using AutoMapper;
using PriraTor.WebApps.API.Contracts.Shared.Metadata;
using PriraTor.WebApps.Capture;
using PriraTor.WebApps.Capture.Devices;
using MediatR;
using Quartz.Util;
using Serilog;

namespace WelroMex.API.Pages.Indexing.Requests
{
    internal static class UploadFile
    {
        internal class Request : IRequest<Guid>
        {
            /// <summary>
            /// Only the payload is checked here; the stream's readability is left to the validator.
            /// </summary>
            public Request(PostCreateUploadRequestModel request, Stream stream, IPrincipal user)
            {
                Payload = request ?? throw new ArgumentNullException(nameof(request));
                Stream = stream;
                User = user;
            }
            
            public PostCreateUploadRequestModel Payload { get; }
            public Stream Stream { get; }
            public IPrincipal User { get; }
        }

        internal class Validator : AbstractValidator<Request>
        {
            public Validator()
            {
                // A filename is required because createFile uses its extension and passes the name
                // on to storage and capture.
                RuleFor(file => file.Payload.Filename).NotEmpty();
                
                RuleForEach(file => file.Payload.Metadata)
                    .SetValidator(new MetadataValidator());

                // Target checks are custom because the rule spans several optional fields at once.
                RuleFor(file => file.Payload.Target)
                    .Custom(validateTarget);

                RuleFor(command => command.Stream)
                    .Custom(validateStream);
            }

            /// <summary>
            /// The stream is only checked for CanRead, not for length or content.
            /// </summary>
            private void validateStream(Stream stream, CustomContext context)
            {
                if (!stream.CanRead)
                {
                    context.AddFailure("Stream cannot be read");
                }
            }

            /// <summary>
            /// At least one identifier must be non-blank. Stage, queue type and queue ids must
            /// parse as GUIDs, but PageId is any string. Several ids may be given together; upload
            /// then uses only the first in its order, so a target with both QueueId and PageId goes
            /// to the queue.
            /// </summary>
            private static void validateTarget(UploadTarget target, CustomContext context)
            {
                var targets = new[] {target.PageId, target.QueueId, target.StageId, target.QueueTypeId};

                if (targets.All(s => s.IsNullOrWhitespace()))
                {
                    context.AddFailure("Upload target requires at least one identifier. None provided");
                }
                else
                {
                    if (!target.StageId.IsNullOrWhitespace() && !Guid.TryParse(target.StageId, out _))
                    {
                        context.AddFailure("Upload target is a stage, but provides an invalid id");
                    }

                    if (!target.QueueTypeId.IsNullOrWhitespace() && !Guid.TryParse(target.QueueTypeId, out _))
                    {
                        context.AddFailure("Upload target is a queue type, but provides an invalid id");
                    }

                    if (!target.QueueId.IsNullOrWhitespace() && !Guid.TryParse(target.QueueId, out _))
                    {
                        context.AddFailure("Upload target is a queue, but provides an invalid id");
                    }
                }
            }
        }

        internal class Handler : IRequestHandler<Request, Guid>
        {
            /// <summary>
            /// The indexing read context is held as a plain DbContext and reached through
            /// Set&lt;T&gt;().
            /// </summary>
            private readonly DbContext _readModel;
            private readonly IMapper _mapper;
            private readonly IMediator _mediator;
            private readonly IQueueService _queueService;
            private readonly IFilesystemFacade _filesystemFacade;
            private readonly ICaptureFacade _captureFacade;
            private readonly IPreProcessingService _preProcessingService;

            private readonly ILogger _logger = Log.ForContext<Handler>();

            public Handler(
                IndexingReadContext readModel,
                IMediator mediator,
                IQueueService queueService,
                IFilesystemFacade filesystemFacade,
                ICaptureFacade captureFacade, IPreProcessingService preProcessingService)
            {
                _readModel = readModel;
                _mediator = mediator;
                _queueService = queueService;
                _filesystemFacade = filesystemFacade;
                _captureFacade = captureFacade;
                _preProcessingService = preProcessingService;
                // A mapper is built for each handler from the metadata profile alone, so only
                // mappings that profile defines are available to mapMetadata.
                _mapper = new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile<MetadataProfile>();
                }).CreateMapper();
            }

            /// <summary>
            /// Commands update the read model asynchronously, so the item is polled for until it
            /// appears. The delay grows with the attempt number (100 ms times the attempt, so the
            /// third waits 300 ms), with 30 seconds passed as the limit and the cancellation token
            /// honoured.
            /// </summary>
            public async Task<Guid> Handle(Request message, CancellationToken cancellationToken)
            {
                var itemId = await upload(message, cancellationToken);

                // Wait for read model to catch up
                await PollyHelpers.PollWithTimeout(
                    token => _readModel.Set<ItemDto>()
                        .AsNoTracking()
                        .Include(dto => dto.File)
                        .FirstOrDefaultAsync(i => i.Id == itemId, token),   
                    dto => dto == default,
                    TimeSpan.FromSeconds(30),
                    i => TimeSpan.FromMilliseconds(i * 100),
                    cancellationToken,
                    (result, i, delay) => _logger.Debug("Item {itemId} not yet ready. Trying again (attempt {attempt})", itemId, i));

                return itemId;
            }

            /// <summary>
            /// Precedence is stage, queue, queue type, page; the exception is reached only when
            /// every field is blank.
            /// </summary>
            private async Task<Guid> upload(Request message, CancellationToken cancellationToken)
            {
                if (!message.Payload.Target.StageId.IsNullOrWhiteSpace())
                {
                    return await resumePipeline(message, cancellationToken);
                }
                
                if (!message.Payload.Target.QueueId.IsNullOrWhitespace())
                {
                    return await uploadToQueue(message, cancellationToken);
                }

                if (!message.Payload.Target.QueueTypeId.IsNullOrWhiteSpace())
                {
                    return await uploadToQueueType(message, cancellationToken);
                }
                
                if (!message.Payload.Target.PageId.IsNullOrWhitespace())
                {
                    return await uploadToPage(message, cancellationToken);
                }

                throw new InvalidOperationException("No valid targets have been provided to upload the file");
            }

            /// <summary>
            /// The queue type id was checked as a GUID by the validator; the Guid constructor
            /// throws if it is not one. A type with no queue raises an exception without a message.
            /// </summary>
            private async Task<Guid> uploadToQueueType(Request message, CancellationToken cancellationToken)
            {
                var queueId = await _queueService.GetQueueForType(new Guid(message.Payload.Target.QueueTypeId), cancellationToken);
                if (queueId == null)
                {
                    throw new InvalidOperationException();
                }

                _logger.Debug("Checking for queue existence: {queueId}", queueId.Value);
                // Existence is checked before any file is stored, so a missing queue fails without
                // leaving a file behind.
                await checkQueueExists(queueId.Value, cancellationToken);

                _logger.Debug("Adding file stream to a queue: {queueId}", queueId.Value);
                return await addFileToQueue(message, cancellationToken, queueId.Value);
            }

            /// <summary>
            /// Only a claims principal holding the capture device claim uses capture; any other
            /// principal, claims-based or not, goes through createFile.
            /// </summary>
            private async Task<Guid> addFileToQueue(Request message, CancellationToken cancellationToken, Guid queueId)
            {
                FileId fileId;
                
                if (message.User is ClaimsPrincipal claimsPrincipal)
                {
                    if (claimsPrincipal.HasClaim(claim => claim.Type == "http://ewa.prirator.com.au/security/claims/captureDevice"))
                    {
                        _logger.Debug("Principal is a capture device, using capture subsystem to create file");
                        fileId = await captureFile(message);
                    }
                    else
                    {
                        fileId = await createFile(message);
                    }
                }
                else
                {
                    fileId = await createFile(message);                    
                }
                
                _logger.Debug("Enqueueing file {fileId} to queue {queueId}", fileId, queueId);
                // The item is created first because the pre-processor command needs its id; the
                // file id is cast to the Guid the command takes.
                var itemId = await _mediator.Send(
                    new CreateItemCommand(
                        message.User.GetUserId(),
                        queueId,
                        (Guid) fileId
                    ),
                    cancellationToken);

                await _mediator.Send(new CreatePreProcessorCommand(itemId),
                    cancellationToken);
                
                _logger.Debug("Enqueued file {fileId} as item {itemId}", fileId, itemId);
                return itemId;
            }

            private async Task<FileId> createFile(Request message)
            {
                // The extension comparison is case-sensitive, so ".EWB" is created as an ordinary
                // file. A bundle import uses only the stream, ignoring the filename and metadata.
                if (Path.GetExtension(message.Payload.Filename).Equals(".ewb"))
                {
                    return await _filesystemFacade.ImportBundle(message.Stream);
                }
                
                return await _filesystemFacade.Create(
                    message.Stream,
                    message.Payload.Filename,
                    mapMetadata(message.Payload.Metadata));
            }

            private async Task<FileId> captureFile(Request message)
            {
                // addFileToQueue calls this only after finding the claim, so deviceClaim is
                // non-null on that path.
                if (!(message.User is ClaimsPrincipal cp))
                {
                    throw new InvalidOperationException("Cannot use capture for current user");
                }
                    
                var deviceClaim = cp.FindFirst("http://ewa.prirator.com.au/security/claims/captureDevice"); 
                _logger.Debug("Principal is for capture device {deviceId}", deviceClaim.Value);
                // The device id is the claim's value, and the capturing user is recorded by the
                // identity name.
                var fileId = await _captureFacade.Capture(
                    (DeviceId) deviceClaim.Value,
                    message.Payload.Filename,
                    message.Stream,
                    message.User.Identity.Name,
                    mapMetadata(message.Payload.Metadata));
                _logger.Debug("Created file {fileId} and captured as device {deviceId}", fileId, deviceClaim.Value);
                return fileId;
            }

            private async Task<Guid> uploadToPage(Request message, CancellationToken cancellationToken)
            {
                // A page target resolves to that page's default queue; a page without one raises
                // an exception without a message.
                var queueId = await _queueService.GetDefaultQueueForPage(message.Payload.Target.PageId, cancellationToken);
                if (queueId == null)
                {
                    throw new InvalidOperationException();
                }

                _logger.Debug("Checking for queue existence: {queueId}", queueId.Value);
                await checkQueueExists(queueId.Value, cancellationToken);

                _logger.Debug("Adding file stream to a queue: {queueId}", queueId.Value);
                return await addFileToQueue(message, cancellationToken, queueId.Value);
            }

            private async Task<Guid> uploadToQueue(Request message, CancellationToken cancellationToken)
            {
                // The validator already rejects a malformed queue id; this parse also yields the
                // Guid that later steps need.
                if (!Guid.TryParse(message.Payload.Target.QueueId, out var queue))
                {
                    throw new InvalidOperationException("Provided Id is not a valid GUID");
                }

                _logger.Debug("Checking for queue existence: {queueId}", queue);
                await checkQueueExists(queue, cancellationToken);

                _logger.Debug("Adding file stream to a queue: {queueId}", queue);
                return await addFileToQueue(message, cancellationToken, queue);
            }

            /// <summary>
            /// The check reads the read model, so a queue created moments ago may not be found yet.
            /// </summary>
            private async Task checkQueueExists(Guid queue, CancellationToken cancellationToken)
            {
                if (!await _readModel
                    .Set<QueueDto>()
                    .AnyAsync(dto => dto.Id == queue, cancellationToken))
                {
                    throw new InvalidOperationException($"Queue {queue} does not exist");
                }
            }

            private async Task<Guid> resumePipeline(Request message, CancellationToken cancellationToken)
            {
                // An unparseable stage id gives Guid.Empty, which returns at once without resuming
                // anything.
                var jobId = Guid.TryParse(message.Payload.Target.StageId, out var jid) ? jid : Guid.Empty;

                if (jobId == Guid.Empty)
                {
                    return Guid.Empty;
                }

                _logger.Debug("Extracting updated metadata");

                var metadata = mapMetadata(message.Payload.Metadata);
                _logger.Verbose( "Metadata {@metadata}", metadata);
                
                // Resume pipeline
                await _preProcessingService.Resume(
                    jobId,
                    message.Stream,
                    message.Payload.Filename,
                    metadata,
                    cancellationToken);

                // Await updated read models
                return (await PollyHelpers.PollWithTimeout(
                    async token => await _readModel.Set<PreProcessorJobDto>()
                        .AsNoTracking()
                        .Include(dto => dto.Stage.PreProcessor.Item)
                        .FirstOrDefaultAsync(dto => dto.Id == jobId, token),
                    dto => dto == default,
                    TimeSpan.FromSeconds(30),
                    i => TimeSpan.FromMilliseconds(i * 100),
                    cancellationToken)).Stage.PreProcessor.Item.Id;
            }
            
            /// <summary>
            /// Request metadata models are converted with the metadata profile into the collection
            /// that storage, capture and pre-processing take.
            /// </summary>
            private IMetadataCollection mapMetadata(IEnumerable<MetadataItemModel> requestMetadata)
            {
                return _mapper.Map<IMetadataCollection>(requestMetadata);
            }
        }
    }
}
