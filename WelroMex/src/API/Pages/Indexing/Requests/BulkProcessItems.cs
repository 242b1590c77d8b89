/*
 * Runs one workflow action over a batch of indexing items that must all sit in the queue named by
 * the request, and reports an outcome for each item. Handle first checks the queue through guard.
 * It then either merges the items into a source item and deletes each merged item, or sends the
 * chosen action for every item, one command at a time through the mediator. getMetadata rebuilds
 * the metadata for each command from the action's mapped metadata plus values taken from frontend
 * results. The reply maps each processed item id to its result id, or to null when its command
 * threw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Indexing.Domain.Commands.Processor;
using PriraTor.WebApps.Indexing.Domain.Processor;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Mapping;
using PriraTor.WebApps.Metadata.Values;
using WelroMex.API.Pages.Indexing.Models;
using WelroMex.MVC.Pages.Indexing.Requests;
using MediatR;
using static Microsoft.AspNet.Identity.IdentityExtensions;
using MetadataCollection = PriraTor.WebApps.Metadata.Values.MetadataCollection;
using Session = WelroMex.Session.Session;
using SingleMetadataItem = PriraTor.WebApps.Metadata.Values.SingleMetadataItem;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public static class BulkProcessItems
    {
        public class Request : IRequest<Dictionary<Guid, Guid?>>
        {
            public string QueueId { get; }
            public BulkProcessItemsRequest Payload { get; }
            public IPrincipal User { get; }

            public Request(string queueId, BulkProcessItemsRequest payload, IPrincipal user)
            {
                QueueId = queueId;
                Payload = payload;
                User = user;
            }
        }

        public class Handler : IRequestHandler<Request, Dictionary<Guid, Guid?>>
        {
            private readonly IndexingReadContext _read;
            private readonly IMediator _mediator;

            private static IMapper createMapper()
            {
                var config = new MapperConfiguration(expression =>
                {
                    expression.AddProfile<MetadataProfile>();
                });

                return config.CreateMapper();
            }

            /// <summary>
            /// Built once when the type is first used and shared by every Handler instance; only
            /// the metadata profile is registered.
            /// </summary>
            private static readonly IMapper _mapper = createMapper();

            public Handler(IndexingReadContext read, IMediator mediator)
            {
                _read = read;
                _mediator = mediator;
            }

            public async Task<Dictionary<Guid, Guid?>> Handle(Request request, CancellationToken cancellationToken)
            {
                // Runs before any command is sent, so a batch spanning another queue fails with
                // nothing processed.
                guard(request);

                // Items whose command threw go to failed and the rest to success; an id must end
                // up in only one of the two for the final ToDictionary to succeed.
                var failed = new List<Guid>();
                var success = new Dictionary<Guid, Guid>();

                if (request.Payload.Action.Id == "merge")
                {
                    var metadata = getMetadata(request.Payload);
                    // The source item id is read from the metadata built by getMetadata, where a
                    // MergeDocumentFrontendResult adds it under this key.
                    var sourceMetadata = metadata["sourceItemId"] as SingleMetadataItem;
                    var merged = await _mediator.Send(
                        new MergeItemsRequest(request.Payload.Items, sourceMetadata.Value, request.User, null));

                    // Only items the merge reports as merged get a delete command; the others land
                    // in neither failed nor success, so they are absent from the reply.
                    foreach (var itemId in request.Payload.Items.Select(i => new Guid(i)))
                    {
                        try
                        {
                            if (merged.Contains(itemId))
                            {
                                var result = await _mediator.Send(
                                    new ProcessItemCommand(itemId, new ProcessPayload
                                    {
                                        SessionId = Session.Session.Get(),
                                        ActionId = "delete",
                                        FileSelection = null,
                                        Metadata = getMetadata(request.Payload),
                                        User = request.User.Identity.GetUserId()
                                    }), cancellationToken);

                                success.Add(itemId, result);
                                continue;
                            }
                        }
                        catch (Exception e)
                        {
                            failed.Add(itemId);
                        }
                    }


                    // Same reply shape as the general path below.
                    return failed.ToDictionary(guid => guid, guid => (Guid?) default)
                        .Concat(success.ToDictionary(pair => pair.Key, pair => (Guid?)pair.Value))
                        .ToDictionary(pair => pair.Key, pair => pair.Value);
                }

                // Any other action id is sent unchanged for each item, awaited in payload order,
                // so one item's failure does not stop the rest.
                foreach (var itemId in request.Payload.Items.Select(i => new Guid(i)))
                {
                    try
                    {
                        // getMetadata is called per item, so each command gets its own freshly
                        // built collection.
                        var result = await _mediator.Send(
                            new ProcessItemCommand(itemId, new ProcessPayload
                            {
                                SessionId = Session.Session.Get(),
                                ActionId = request.Payload.Action.Id,
                                FileSelection = null,
                                Metadata = getMetadata(request.Payload),
                                User = request.User.Identity.GetUserId()
                            }), cancellationToken);

                        success.Add(itemId, result);
                    }
                    catch (Exception e)
                    {
                        failed.Add(itemId);
                    }
                }

                // Failed ids map to null and successes to their result; for items A, B and C where
                // only B throws, the reply is {A: rA, B: null, C: rC}.
                return failed.ToDictionary(guid => guid, guid => (Guid?)default)
                    .Concat(success.ToDictionary(pair => pair.Key, pair => (Guid?)pair.Value))
                    .ToDictionary(pair => pair.Key, pair => pair.Value);
            }

            /// <summary>
            /// Returns null for a null payload; otherwise starts from the mapped action metadata,
            /// or an empty collection when there is none, and appends items for each recognised
            /// frontend result.
            /// </summary>
            private IMetadataCollection getMetadata(BulkProcessItemsRequest request)
            {
                if (request == null)
                {
                    return null;
                }

                var metadata = request.Action.Metadata != null
                    ? _mapper.Map<IMetadataCollection>(request.Action.Metadata)
                    : new MetadataCollection(null);

                // A null Frontend list is treated as empty, and results of other types add
                // nothing.
                foreach (var result in request.Action.Frontend ?? Enumerable.Empty<FrontendResult>())
                {
                    switch (result)
                    {
                        // A queue selection adds both the comments and the target queue id under
                        // route keys.
                        case QueueSelectionFrontendResult queueSelection:

                            metadata.Add(new SingleMetadataItem("route.comments")
                            {
                                Value = queueSelection.Comments
                            });

                            metadata.Add(new SingleMetadataItem("route.targetQueue")
                            {
                                Value = queueSelection.QueueId
                            });

                            break;
                        case MergeDocumentFrontendResult mergeDocument:

                            metadata.Add(new SingleMetadataItem("sourceItemId")
                            {
                                Value = mergeDocument.MasterItemId
                            });
                            break;
                    }
                }

                return metadata;
            }

            /// <summary>
            /// Throws unless the listed items found in the read model all belong to one queue and
            /// that queue equals request.QueueId.
            /// </summary>
            private void guard(Request request)
            {
                // new Guid throws FormatException for a string that is not a GUID, both for the
                // items here and for QueueId below.
                var ids = request.Payload.Items.Select(i => new Guid(i));
                // Single throws InvalidOperationException when no listed item is found or when the
                // items span several queues.
                var queueId =
                    _read.Items.Where(dto => ids.Contains(dto.Id))
                        .Select(dto => dto.Queue.Id)
                        .Distinct()
                        .Single();

                if (queueId != new Guid(request.QueueId))
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
