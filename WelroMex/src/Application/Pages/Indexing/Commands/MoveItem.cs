/*
 * Moves an indexing item to the default queue of a target page picked in a submitted form, after
 * saving form-derived metadata onto the item's file. The handler first checks that the target page
 * exists among the indexing pages and that the user may view it. It then resolves the target
 * queue, merges parsed field results and fixed route and reject keys into the file metadata, and
 * commits. Next it asks the item service to move the item. Last, it polls the read model until the
 * item shows in the target queue or 30 seconds pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Common;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Item;
using PriraTor.WebApps.Indexing.Domain.Queue;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.Services;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using WelroMex.MVC.Forms.Fields.Translators;
using WelroMex.Shared.Fields.Results;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Polly;
using Serilog;

namespace WelroMex.Application.Pages.Indexing.Commands {
    public class MoveItem {
        public class Command : IRequest {
            public Command(string itemId, NameValueCollection formCollection, IPrincipal user) {
                // The id is parsed eagerly, so a bad value throws ArgumentException naming itemId
                // while the command is built.
                ItemId = parseItemId(itemId);
                Collection = formCollection;
                User = user;
            }

            public NameValueCollection Collection { get; }
            public Guid ItemId { get; }
            public IPrincipal User { get; }

            private Guid parseItemId(string itemId) {
                if (!Guid.TryParse(itemId, out var id)) {
                    throw new ArgumentException("Provided Id is not a valid identifier", "itemId");
                }

                return id;
            }
        }

        internal class Handler : AsyncRequestHandler<Command> {
            private readonly IRepository<IDomainEvent> _repository;
            private readonly IPageManagementService _pageManagement;
            private readonly MvcFormFieldCollectionProxy.Factory _mvcFormFieldCollectionProxy;
            private readonly IFieldResultConverter _resultConverter;
            private readonly IFileStorageRepository _fileRepository;
            private readonly IPermissionsService _authz;
            private readonly IQueueService _queueService;
            private readonly ItemService _itemService;
            private readonly IndexingReadContext _readModel;
            private readonly ILogger _logger = Log.ForContext<Handler>();

            public Handler(IRepository<IDomainEvent> repository, IPageManagementService pageManagement,
                MvcFormFieldCollectionProxy.Factory mvcFormFieldCollectionProxy, IFieldResultConverter resultConverter,
                IFileStorageRepository fileRepository, IPermissionsService authz, IQueueService queueService,
                ItemService itemService, IndexingReadContext readModel) {
                _repository = repository;
                _pageManagement = pageManagement;
                _mvcFormFieldCollectionProxy = mvcFormFieldCollectionProxy;
                _resultConverter = resultConverter;
                _fileRepository = fileRepository;
                _authz = authz;
                _queueService = queueService;
                _itemService = itemService;
                _readModel = readModel;
            }
            

            /// <summary>
            /// The guards and queue lookup run before any write, so a rejected move changes
            /// nothing. Metadata is committed before the move, so if the move fails the saved
            /// metadata stays.
            /// </summary>
            protected override async Task Handle(Command message, System.Threading.CancellationToken cancellationToken) {
                guard(message);
                var targetQueue = await getTargetQueue(message, cancellationToken, message.User);

                var item = await updateMetadata(message, cancellationToken);

                await _itemService.MoveToQueue(item.Id, targetQueue, cancellationToken);
                await waitForRead(cancellationToken, item, targetQueue);
            }
            

            private async Task<Guid> getTargetQueue(Command message, CancellationToken ct, IPrincipal user) {
                // "moveTo.target" holds the target page id; guard reads the same key.
                var moveToTarget = message.Collection["moveTo.target"];
                var targetQueue = await _queueService.GetDefaultQueueForPage(moveToTarget, ct, user);

                // No default queue for the page gives null here, and throwing stops the command
                // before any metadata is written.
                if (!targetQueue.HasValue) {
                    throw new InvalidOperationException("Target queue could not be found");
                }
                
                return targetQueue.GetValueOrDefault();
            }

            private async Task<Item> updateMetadata(Command message, CancellationToken cancellationToken) {
                var item = _repository.Get<Item>(message.ItemId);

                var file = _fileRepository.Get(item.FileId);
                var fileMetadata = file.Metadata;

                var fieldMetadata = await getMetadata(message.Collection, item, cancellationToken);
                // Form values are merged into the file's existing metadata, and Commit then
                // persists the file repository's changes.
                fileMetadata.Merge(fieldMetadata);

                await _fileRepository.Commit();

                return item;
            }

            private async Task waitForRead(CancellationToken cancellationToken, Item item, Guid targetQueue) {
                // After 30 seconds the timeout fires, and a warning is logged.
                var policy = Policy.TimeoutAsync(TimeSpan.FromSeconds(30d), onTimeoutAsync: (context, span, t) => {
                    _logger.Warning("Failed to wait for refresh.");
                    return t;
                });

                await policy.ExecuteAsync(async ct => {
                    // Each pass re-reads the item untracked, so it sees fresh read-model rows. At
                    // 50 ms between passes that is about 600 passes in the 30 seconds. FirstAsync
                    // throws if the item is not yet in the read model.
                    while (!ct.IsCancellationRequested) {
                        var readItem = await _readModel.Items.AsNoTracking().Include(i => i.Queue)
                            .FirstAsync(dto => dto.Id == item.Id, cancellationToken);

                        if (readItem.Queue.Id == targetQueue) {
                            break;
                        }

                        // The delay takes the policy's token, so the timeout can cut the wait
                        // short.
                        await Task.Delay(50, ct);
                    }
                }, cancellationToken);
            }

            private void guard(Command message) {
                var moveToPage = message.Collection["moveTo.target"];
                var itemId = message.ItemId;

                guardCanMoveItem(itemId);
                guardTargetPageExists(moveToPage);
                guardTargetPageAuthorized(message.User, moveToPage);
            }


            private void guardTargetPageAuthorized(IPrincipal user, string pageId) {
                // The user must be allowed to view the target page's indexing resource. Otherwise
                // a warning is logged and a SecurityException is thrown.
                if (_authz.Authorize(user, IndexingResource.ForPage(pageId), "http://webapps.prirator.com/authorization/operations/indexing/page#view")) {
                    return;
                }

                _logger.Warning("Cannot move to page {pageId}", pageId);
                throw new System.Security.SecurityException("Cannot access resource");
            }

            private void guardTargetPageExists(string targetPageId) {
                // All is true on an empty sequence, so with no indexing pages the target counts as
                // missing. Example: pages A and B with target C gives true, and the method throws.
                var missing = _pageManagement.GetPages().OfType<IIndexingPage>().All(p => p.Id != targetPageId);
                if (missing) {
                    throw new InvalidOperationException($"Target page {targetPageId} does not exist");
                }
            }

            private void guardCanMoveItem(Guid itemId) {
                _logger.Debug("Checking if item {itemId} can be moved", itemId);
                _logger.Warning("Check not implemented");
            }

            private async Task<IMetadataCollection> getMetadata(NameValueCollection messageFormCollection, Item item,
                CancellationToken ct) {
                // The fields come from the page whose queue types include the item's current queue
                // type, not from the target page. First throws if no page matches.
                Queue queue = _repository.Get<Queue>(item.QueueId);
                var page = _pageManagement.GetPages().OfType<IIndexingPage>()
                    .First(p => p.QueueTypes.Any(t => t.Id == queue.QueueType));
                var fields = page.Fields;

                // The proxy adapts the raw form to those fields, and the converter parses the
                // result into metadata.
                var formCollection = _mvcFormFieldCollectionProxy(messageFormCollection, fields);
                var metadata = await _resultConverter.ParseFieldResults(formCollection, fields, ct);

                legacyMetadata(messageFormCollection, metadata);

                return metadata;
            }

            private static void legacyMetadata(NameValueCollection messageFormCollection,
                IMetadataCollection metadata) {
                // These keys copy raw form values. A NameValueCollection returns null for an
                // absent key, so a missing input adds an entry with a null value.
                metadata.Add(new SingleMetadataItem("route.comments") {Value = messageFormCollection["routeComments"]});
                metadata.Add(new SingleMetadataItem("route.targetUser")
                    {Value = messageFormCollection["routeTargetUser"]});
                metadata.Add(new SingleMetadataItem("route.targetPage")
                    {Value = messageFormCollection["routeTargetPage"]});
                metadata.Add(new SingleMetadataItem("reject.comments")
                    {Value = messageFormCollection["rejectComments"]});
                metadata.Add(new SingleMetadataItem("moveFileField")
                    {Value = messageFormCollection["moveFileField"]});
            }
        }
    }
}
