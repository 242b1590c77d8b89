/*
 * Handles a form post that starts processing of an indexing item, then waits briefly for the
 * outcome. The handler first checks that the user may view the item's queue and reads the include
 * choices from the viewer JSON. It merges the posted field values into the file's stored metadata
 * and commits them, then builds a payload, checks quota and sends the domain command. It then
 * polls the read model until the item leaves its queue or stops being active, and gives up quietly
 * after thirty seconds. The quota check runs after the commit, so a refused request still keeps
 * the merged metadata.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using MediatR;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing;
using IndexingResource = PriraTor.WebApps.Authorization.Contracts.Pages.Indexing.IndexingResource;
using WelroMex.MVC.Forms.Fields.Translators;
using WelroMex.Shared.Fields.Results;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.Domain.Processor;
using PriraTor.WebApps.Indexing.Domain.Item.Events;
using PriraTor.WebApps.Indexing.Domain.Commands.Processor;
using Serilog;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Polly;
using PriraTor.WebApps.Indexing.Throughput;

namespace WelroMex.Presentation.MVC.Commands.Pages.Indexing
{
    public class ProcessItem
    {
        /// <summary>
        /// Carries the item id as a GUID string, the chosen action id and the raw posted form; a
        /// null argument throws ArgumentNullException.
        /// </summary>
        public class Request : IRequest
        {
            public string ItemId { get; }
            public string Action { get; }

            /// <summary>
            /// Holds the schema field values plus the extra keys read by extractViewerData and
            /// legacyMetadata.
            /// </summary>
            public NameValueCollection FormCollection { get; }

            public Request(string itemId, string action, NameValueCollection formCollection)
            {
                ItemId = itemId ?? throw new ArgumentNullException(nameof(itemId));
                Action = action ?? throw new ArgumentNullException(nameof(action));
                FormCollection = formCollection ?? throw new ArgumentNullException(nameof(formCollection));
            }
        }

        internal class Handler : AsyncRequestHandler<Request>
        {
            private readonly IPageManagementService _management;
            private readonly MvcFormFieldCollectionProxy.Factory _mvcFormFieldCollectionProxy;
            private readonly IFieldResultConverter _resultConverter;

            private readonly IFileStorageRepository _fileRepository;

            private readonly IndexingReadContext _readModel;
            private readonly IPermissionsService _permissions;
            private readonly IMediator _mediator;
            private readonly IQuotaFacade _quotaFacade;

            /// <summary>
            /// Events from this logger carry the handler type as source context.
            /// </summary>
            private readonly ILogger _logger = Log.ForContext<Handler>();

            public Handler(IPageManagementService management,
                MvcFormFieldCollectionProxy.Factory mvcFormFieldCollectionProxy,
                IFieldResultConverter resultConverter,
                IFileStorageRepository fileRepository,
                IndexingReadContext readModel,
                IPermissionsService permissions,
                IMediator mediator,
                IQuotaFacade quotaFacade)
            {
                _management = management;
                _mvcFormFieldCollectionProxy = mvcFormFieldCollectionProxy;
                _resultConverter = resultConverter;
                _fileRepository = fileRepository;
                _readModel = readModel;
                _permissions = permissions;
                _mediator = mediator;
                _quotaFacade = quotaFacade;
            }

            protected override async Task Handle(Request message, CancellationToken ct)
            {
                // Authorization comes first, so a user who may not view the queue causes no
                // metadata write and no command.
                await guard(message);

                var viewerData = extractViewerData(message);

                // Guid.Parse throws FormatException for an id that is not a GUID.
                var itemId = Guid.Parse(message.ItemId);
                var item = await getItem(itemId);
                // Merging and committing happen before the payload is built, so the payload
                // carries the merged collection.
                var file = await updateFile(message, ct, item);

                var payload = createPayload(message, file, viewerData, item);

                await checkQuota(payload, item.Id);

                _logger.Debug("Dispatching domain command to start processing");
                await _mediator.Send(new ProcessItemCommand(itemId, payload), ct);

                // The queue id is captured before processing so the poll can tell when the item
                // has moved to another queue.
                await completedProcessing(item.Id, item.Queue.Id, ct);
            }

            private async Task checkQuota(ProcessPayload payload, Guid itemId)
            {
                // When the quota facade answers false, the request fails with HTTP 402 Payment
                // Required.
                var result = await _quotaFacade.CanProcess(itemId, payload.ActionId);

                if (!result)
                    throw new HttpException(402, "Insufficient quota for processing this document");
            }

            private static ProcessPayload createPayload(Request message, IFile file, ViewerDataModel viewerData,
                ItemDto item)
            {
                // Subject is true only if an include entry parses to the item's GUID and is
                // flagged; entries are parsed in order until a match. Attachments and artefacts
                // keep only the ids present in both the file and the viewer data. Example:
                // attachments A and B with include [{A,true},{C,false}] give {A:true}. An id
                // listed twice in the viewer data makes ToDictionary throw.
                return new ProcessPayload()
                {
                    Metadata = file.Metadata,
                    ActionId = message.Action,
                    User = Thread.CurrentPrincipal.Identity.Name,
                    SessionId = Session.Session.Get(),
                    FileSelection = new FileSelection
                    {
                        Subject = viewerData.Include.FirstOrDefault(m => Guid.Parse(m.Id) == item.Id)?.Included ??
                                  false,
                        Attachments = file.Attachments.Join(
                                viewerData.Include,
                                attachment => attachment.Info.Id,
                                model => model.Id,
                                (attachment, model) => model)
                            .ToDictionary(m => m.Id, m => m.Included),
                        Artefacts = file.Artefacts.Join(
                                viewerData.Include,
                                artefact => artefact.Info.Id,
                                model => model.Id,
                                (artefact, model) => model)
                            .ToDictionary(m => m.Id, m => m.Included)
                    }
                };
            }

            [Obsolete("Updating of file data performed by processing execution")]
            private async Task<IFile> updateFile(Request message, CancellationToken ct, ItemDto item)
            {
                var file = _fileRepository.Get(item.File.Id);

                var collection = file.Metadata;
                var metadata = await getMetadata(message.FormCollection, item, ct);

                collection.Merge(metadata);

                await _fileRepository.Commit();

                return file;
            }

            private static ViewerDataModel extractViewerData(Request message)
            {
                // The "data.viewer" form field is expected to hold JSON shaped like
                // {"include":[{"id":"...","include":true}]}.
                return JsonConvert.DeserializeObject<ViewerDataModel>(message.FormCollection["data.viewer"]);
            }

            /// <summary>
            /// Loads the item with its file and queue, which the later steps read; an unknown id
            /// throws InvalidOperationException.
            /// </summary>
            private async Task<ItemDto> getItem(Guid itemId) =>
                await _readModel.Items
                        .Include(i => i.File)
                        .Include(i => i.Queue)
                        .FirstOrDefaultAsync(dto => dto.Id == itemId)
                    ?? throw new InvalidOperationException();

            private async Task guard(Request message)
            {
                // Only the item's queue is needed here, for the permission check below.
                var itemQueue = (await _readModel.Items
                        .Include(dto => dto.Queue)
                        .FirstOrDefaultAsync(dto => dto.Id == Guid.Parse(message.ItemId)))
                        .Queue;

                // Lacking view permission on the queue is reported as the queue not being found,
                // not as a permission failure.
                if (!_permissions.Authorize(Thread.CurrentPrincipal,
                    IndexingResource.ForQueue(itemQueue.Id),
                    "http://webapps.prirator.com/authorization/operations/indexing/queue#view"))
                {
                    throw new QueueNotFoundException(itemQueue.Id);
                }
            }

            private async Task completedProcessing(Guid itemId, Guid queueId, CancellationToken cancellationToken)
            {
                _logger.Debug("Waiting for item processing item to finish executing");
                try
                {
                    var stopwatch = System.Diagnostics.Stopwatch.StartNew();
                    // The thirty-second timeout bounds the whole retry loop, and its cancellation
                    // token reaches every database poll.
                    await Policy
                        .TimeoutAsync(TimeSpan.FromSeconds(30)) // Don't wait for too long
                        .ExecuteAsync(async timeoutCancellation =>
                        {
                            // Retries forever while the item is not ready, waiting 100 ms times
                            // the attempt number: 100, 200, 300 ms and so on. Twenty-four retries
                            // add up to 30,000 ms, so the timeout trips at about that point, or
                            // sooner once query time is counted.
                            var policy = Policy
                                .HandleResult<bool>(ready => !ready)
                                .WaitAndRetryForeverAsync(i => TimeSpan.FromMilliseconds(100 * i));

                            await policy.ExecuteAsync(async retryCancellation =>
                            {
                                // AsNoTracking makes each poll read fresh rows instead of an
                                // entity the context is already tracking from earlier queries.
                                var item = await _readModel.Items
                                    .AsNoTracking()
                                    .Include(dto => dto.Queue)
                                    .FirstOrDefaultAsync(dto => dto.Id == itemId, retryCancellation);
                                return isReady(queueId, item);
                            }, timeoutCancellation);
                        }, cancellationToken); // Allow external cancellation

                    stopwatch.Stop();
                    _logger.Debug("Wait for item processing state change complete. Tool {time}", stopwatch.Elapsed);
                }
                catch (Polly.Timeout.TimeoutRejectedException)
                {
                    _logger.Warning("Waiting for item process state timed out");
                }
            }

            /// <summary>
            /// Ready means the item has left the original queue or is no longer Active. A missing
            /// row counts as not ready, so polling continues. Example: same queue and Active gives
            /// false, so polling goes on.
            /// </summary>
            private static bool isReady(Guid queueId, ItemDto item)
            {
                if (item == null) return false;
                if (item.Queue.Id != queueId) return true;
                if (item.Status != ItemStatus.Active) return true;
                return false;
            }

            /// <summary>
            /// Obsolete form value parsing. Converting from a flattened representation to a structured one.
            ///
            /// The use of newer MVC Model Binding is preferred for this code
            /// </summary>
            private async Task<IMetadataCollection> getMetadata(NameValueCollection messageFormCollection,
                ItemDto item,
                CancellationToken ct)
            {
                // Uses the first indexing page whose queue types include the item's queue type; if
                // there is none, First throws InvalidOperationException.
                var indexingPage = _management
                    .GetPages()
                    .OfType<IIndexingPage>()
                    .First(p => p.QueueTypes.Any(t => t.Id == item.Queue.TypeId));

                // Disabled fields go to neither the proxy nor the converter, so their posted
                // values are not parsed.
                var fields = indexingPage.Fields.Where(f => !f.Disabled);

                var proxy = _mvcFormFieldCollectionProxy.Invoke(messageFormCollection, fields);
                var metadata = await _resultConverter.ParseFieldResults(proxy, fields, ct);

                // The non-schema keys go into the same collection that updateFile merges into the
                // file.
                legacyMetadata(messageFormCollection, metadata);

                return metadata;
            }

            // Non-Schema fields
            private static void legacyMetadata(NameValueCollection messageFormCollection, IMetadataCollection metadata)
            {
                // Copies four fixed form keys into metadata; a key missing from the form yields a
                // null Value from the NameValueCollection indexer, and the item is still added.
                metadata.Add(new SingleMetadataItem("route.comments")
                {
                    Value = messageFormCollection["routeComments"]
                });
                metadata.Add(new SingleMetadataItem("route.targetQueue")
                {
                    Value = messageFormCollection["routeTargetQueue"]
                });
                metadata.Add(new SingleMetadataItem("reject.comments")
                {
                    Value = messageFormCollection["rejectComments"]
                });
                metadata.Add(new SingleMetadataItem("moveFileField")
                {
                    Value = messageFormCollection["moveFileField"]
                });
            }
        }

        /// <summary>
        /// Shape of the data.viewer JSON: each entry pairs an id of the subject, an attachment or
        /// an artefact with the user's include flag.
        /// </summary>
        public class ViewerDataModel
        {
            [JsonProperty("include")] public IncludeModel[] Include { get; set; }
        }

        public class IncludeModel
        {
            [JsonProperty("id")] public string Id { get; set; }
            /// <summary>
            /// A missing "include" flag deserializes as false.
            /// </summary>
            [JsonProperty("include")] public bool Included { get; set; }
        }
    }
}
