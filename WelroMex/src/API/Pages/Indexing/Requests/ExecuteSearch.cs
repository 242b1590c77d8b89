/*
 * Runs a search over indexing items for the pages a request names. It keeps only pages the user
 * may search, then loads read-model items from those pages' queue types that are finished or
 * finished recently. It fetches each item's file from file storage in one batch and filters the
 * items by the first search constraint. The matches are grouped by queue and then by page, and
 * each match is mapped into an item model with metadata, history and a thumbnail. Control runs
 * Handle, search, buildModel, getPageResult, getQueueResult, then getItemModel, all sharing one
 * AutoMapper instance per handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.API.Contracts.Shared.Metadata;
using WelroMex.API.Shared.Files.Models;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization;
using PriraTor.WebApps.Metadata.Serialization.Mapping;
using PriraTor.WebApps.Metadata.Values;
using PriraTor.WebApps.SDK.FileManagement.Bundle;
using WelroMex.API.Pages.Indexing.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Serilog;
using ItemStatus = PriraTor.WebApps.Indexing.ReadModel.ItemStatus;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public static class ExecuteSearch
    {
        /// <summary>
        /// Carries the search model and the principal; the principal is checked against each
        /// requested page before any items are read.
        /// </summary>
        public class Request : IRequest<SearchResults>
        {
            public Request(ExecuteSearchRequest model, IPrincipal user)
            {
                Model = model;
                User = user;
            }

            public ExecuteSearchRequest Model { get; }
            public IPrincipal User { get; }
        }

        internal class Handler : IRequestHandler<Request, SearchResults>
        {
            /// <summary>
            /// Builds a mapper from the metadata, thumbnail and indexing-list profiles; the field
            /// initializer below calls it once for each Handler instance.
            /// </summary>
            private static IMapper createMapper()
            {
                return new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile<PriraTor.WebApps.Metadata.Serialization.Mapping.MetadataProfile>();
                    cfg.AddProfile<ThumbnailProfile>();
                    cfg.AddProfile<IndexingListProfile>();
                }).CreateMapper();
            }

            private readonly ILogger _logger = Log.ForContext<Handler>();
            private readonly IMapper _mapper = createMapper();
            
            private readonly IPageManagementService _pageManagement;
            private readonly IndexingReadContext _readModel;
            private readonly IPermissionsService _permissionService;
            private readonly IFileStorageRepository _fileManagement;
            private readonly UrlHelper _urlHelper;

            public Handler(IPageManagementService pageManagement,
                IndexingReadContext readModel,
                IPermissionsService permissionService,
                IFileStorageRepository fileManagement,
                UrlHelper urlHelper)
            {
                _pageManagement = pageManagement;
                _readModel = readModel;
                _permissionService = permissionService;
                _fileManagement = fileManagement;
                _urlHelper = urlHelper;
            }
            
            public async Task<SearchResults> Handle(Request message, CancellationToken cancellationToken)
            {
                // A page contributes queue types only if its Id is among the requested subjects
                // and the user is authorized for the search operation on it. If no page passes,
                // typeIds is empty, Contains matches nothing and the item query returns no rows.
                var types = _pageManagement
                    .GetPages()
                    .OfType<IIndexingPage>()
                    .Where(p => message.Model.Subjects.Any(s => s.Id == p.Id))
                    .Where(p => _permissionService.Authorize(
                        message.User, IndexingResource.ForPage(p.Id),
                        "http://webapps.prirator.com/authorization/operations/indexing/page#search"))
                    .SelectMany(p => p.QueueTypes)
                    .ToList();

                var typeIds = types.Select(t => t.Id).ToList();
                // Window for recently finished items: if the handler runs at 12:00 UTC, lastRun is
                // 11:30, so a preprocessor started at 11:45 counts and one started at 11:15 does
                // not.
                var lastRun = DateTimeOffset.UtcNow.AddMinutes(-30);
                // The includes load the graph that later steps read, such as Queue for grouping
                // and the preprocessor and processor trees for the mapper. In the filter, && binds
                // tighter than ||, so an item passes if it is Completed, if it is Deleted, or if
                // the whole preprocessing clause holds. All over an item with no stages is true.
                var items = await _readModel.Items
                    .Include(q => q.Queue)
                    .Include(dto => dto.File)
                    .Include(dto => dto.PreProcessors)
                    .ThenInclude(dto => dto.Stages)
                    .ThenInclude(dto => dto.Jobs)
                    .ThenInclude(dto => dto.Children)
                    .Include(dto => dto.PreProcessors)
                    .ThenInclude(dto => dto.Parent)
                    .ThenInclude(dto => dto.Stage)
                    .ThenInclude(dto => dto.PreProcessor)
                    .ThenInclude(dto => dto.Item)
                    .Include(dto => dto.Processors)
                    .ThenInclude(dto => dto.Stages)
                    .Include(dto => dto.Claimed)
                    .Where(q => typeIds.Contains(q.Queue.TypeId))
                    .Where(item => 
                        // items in the following states are finished
                        item.Status == ItemStatus.Completed ||
                        item.Status == ItemStatus.Deleted ||
                        // or are finishing now
                        item.PreProcessors.OrderBy(processorDto => processorDto.Started).Any(p => p.Status == PreProcessorStatus.Complete) && // have finished preprocessing
                        item.PreProcessors.SelectMany(p => p.Stages).All(stageDto => 
                            !stageDto.Jobs.SelectMany(j => j.Children).Any() && // have no more preprocessors to run
                            !stageDto.Jobs.SelectMany(j => j.Children).Any() &&
                            stageDto.PreProcessor.Started > lastRun) // and have not run more than 30 minutes ago
                    )
                    .ToListAsync(cancellationToken);

                // Filtering needs the stored files, which live outside the read model, so it
                // happens in memory after the query.
                var matches = await search(items, message.Model.Constraints, cancellationToken);

                return await buildModel(matches);
            }

            /// <summary>
            /// Groups in two levels: first by queue Id, then each queue group by the page that owns
            /// its queue type. For example, matches in queues A and B of type T on page P and in
            /// queue C of type U on page Q give P:[A,B] and Q:[C].
            /// </summary>
            private async Task<SearchResults> buildModel(IEnumerable<ResultPair> matches)
            {
                var byPage = matches
                    .GroupBy(pair => pair.Item.Queue.Id)
                    .GroupBy(queueGroup => pageForType(queueGroup.First().Item.Queue.TypeId));

                return new SearchResults
                {
                    Pages = byPage.Select(getPageResult)
                        .ToArray()
                };
            }

            /// <summary>
            /// The outer key is the page Id string from pageForType and each inner group is one
            /// queue. First throws InvalidOperationException if no indexing page has that Id,
            /// including a null key.
            /// </summary>
            private PageResult getPageResult(IGrouping<string,IGrouping<Guid, ResultPair>> pageResults)
            {
                var page = _pageManagement.GetPages().OfType<IIndexingPage>()
                    .First(p => p.Id == pageResults.Key);
                
                return new PageResult()
                {
                    Id = page.Id,
                    Name = page.Name,
                    Queues = pageResults.Select(res => getQueueResult(res, page)).ToArray()
                };
            }

            private QueueResult getQueueResult(IGrouping<Guid, ResultPair> queueResults, IIndexingPage page)
            {
                // Find looks up the queue by primary key; EF Core returns an entity already
                // tracked from the included Queue navigation without a new query.
                var queue = _readModel.Queues.Find(queueResults.Key);
                
                return new QueueResult()
                {
                    Id = queue.Id.ToString(),
                    Name = queue.ResolveName(page.QueueTypes),
                    Type = page.QueueTypes.FirstOrDefault(qt => qt.Id == queue.TypeId).ResolveType(),
                    Items = queueResults.Select(i => getItemModel(i.Item, i.File, page)).ToArray()
                };
            }

            /// <summary>
            /// Returns the Id of the first indexing page that declares the type, or null when none
            /// does.
            /// </summary>
            private string pageForType(Guid typeId)
            {
                return _pageManagement.GetPages()
                    .OfType<IIndexingPage>()
                    .FirstOrDefault(page => page.QueueTypes.Any(t => t.Id == typeId))
                    ?.Id;
            }

            /// <summary>
            /// Only the first constraint is applied, and First throws InvalidOperationException
            /// when none is given. Files for all items are fetched in a single call with every
            /// detail included and keyed by Id; ToDictionary throws if two returned files share an
            /// Id.
            /// </summary>
            private async Task<IEnumerable<ResultPair>> search(List<ItemDto> items,
                IEnumerable<ExecuteConstraint> modelConstraints, CancellationToken cancellationToken)
            {
                var constraint = modelConstraints.First();

                var files = (await _fileManagement.Get(items.Select(dto => dto.File.Id).ToArray(),
                    FileDetailInclusions.All,
                    cancellationToken))
                    .ToDictionary(f => f.Id, f => f);
                
                // An item whose file was not returned is left out, since the filters below
                // dereference File.
                var itemsWithFiles = items.Select(item => new ResultPair(item, getFileForItem(item,files)))
                    .Where(p => p.File != null)
                    .ToList();

                // Each branch returns a materialized list. A constraint Id that no inner case
                // handles breaks out to the empty result at the end.
                switch (constraint.Type)
                {
                    // Finds the file's metadata entry whose Id equals the constraint Id and
                    // matches on a case-insensitive substring. For example, "inv" matches a value
                    // "Invoice". Object and grid entries never match, a missing entry falls to
                    // default, and a null Value or Values counts as no match.
                    case SearchParameter.Types.Metadata:
                        return itemsWithFiles.Where(p =>
                            {
                                var metadata = p.File.Metadata.FirstOrDefault(m => m.Id == constraint.Id);
                                switch (metadata)
                                {
                                    case ObjectMetadataItem _:
                                    case GridMetadataItem _:
                                        return false;
                                    // A multi-valued entry matches if any one of its values
                                    // contains the text.
                                    case MultipleMetadataItem m:
                                        return m.Values?
                                            .Any(v => v.Value.ToLowerInvariant()
                                                .Contains(constraint.Value.ToLowerInvariant())) ?? false;
                                    case SingleMetadataItem i:
                                        return i.Value?.ToLowerInvariant()
                                            .Contains(constraint.Value.ToLowerInvariant()) ?? false;
                                    default:
                                        return false;
                                }
                            })
                            .ToList();

                    case SearchParameter.Types.File:
                        switch (constraint.Id)
                        {
                            // Case-insensitive substring of the file subject's name.
                            case "name":
                                return itemsWithFiles.Where(p =>
                                        p.File.Subject.Name.ToLowerInvariant().Contains(constraint.Value.ToLowerInvariant()))
                                    .ToList();
                            // Compared without case folding against Guid.ToString(), which yields
                            // lowercase hex with hyphens, so uppercase query text does not match.
                            case "id":
                                return itemsWithFiles.Where(p => p.File.Id.ToString().Contains(constraint.Value))
                                    .ToList();
                        }

                        break;

                    case SearchParameter.Types.History:
                        switch (constraint.Id)
                        {
                            // An event with a null User counts as no match, so it cannot make a
                            // file pass.
                            case "user":
                                return itemsWithFiles.Where(p =>
                                    {
                                        return p.File.History.Any(e =>
                                            e.User?.ToLowerInvariant().Contains(constraint.Value.ToLowerInvariant()) ??
                                            false);
                                    })
                                    .ToList();
                            // Matches on a case-insensitive substring of the event type; unlike
                            // the user case, Type is lowered without a null check.
                            case "event":
                                return itemsWithFiles.Where(p =>
                                        { return p.File.History.Any(e => e.Type.ToLowerInvariant().Contains(constraint.Value.ToLowerInvariant())); })
                                    .ToList();
                        }

                        break;
                }

                return Enumerable.Empty<ResultPair>();
            }

            /// <summary>
            /// Returns null when storage did not return the item's file; search drops such pairs
            /// before filtering.
            /// </summary>
            private IFile getFileForItem(ItemDto item, IDictionary<Guid, IFile> files)
            {
                if (!files.TryGetValue(item.File.Id, out var file))
                    return null;
                
                return file;
            }

            /// <summary>
            /// Pairs a read-model item with its stored file; after search filters the pairs, File
            /// is non-null for each one that reaches the model-building methods.
            /// </summary>
            private class ResultPair
            {
                public ResultPair(ItemDto item, IFile file)
                {
                    Item = item;
                    File = file;
                }

                public ItemDto Item { get; }
                public IFile File { get; }
            }

            /// <summary>
            /// The item is mapped first, and the file is then mapped onto the existing model.File
            /// instance. Metadata, history and thumbnail are set after that, so their values
            /// replace anything the file mapping wrote to the same properties.
            /// </summary>
            private ItemDetail getItemModel(ItemDto item, IFile file, IIndexingPage page)
            {
                var model = _mapper.Map<ItemDetail>(item);

                _mapper.Map(file, model.File);
                
                includeMetadata(page, file, model.File);
                includeHistory(file, model.File);
                model.File.Thumbnail = getThumbnail(item.Id, file);

                return model;
            }

            /// <summary>
            /// A file with a thumbnail artefact gets a preview thumbnail; any other file gets one
            /// chosen by mime type.
            /// </summary>
            private Thumbnail getThumbnail(Guid itemId, IFile file)
            {
                if (hasPreview(file))
                {
                    _logger.Verbose("File {fileId} contains a preview. Returning preview thumbnail", file.Id);
                    return getPreviewThumbnail(itemId, file);
                }

                _logger.Verbose("File {fileId} does not contain a preview. Returning mime thumbnail", file.Id);
                return getMimeThumbnail(file);
            }

            /// <summary>
            /// The preview is keyed by the item Id rather than the file Id and carries the mime
            /// thumbnail as its fallback.
            /// </summary>
            private static PreviewThumbnail getPreviewThumbnail(Guid itemId, IFile file)
            {
                return new PreviewThumbnail(itemId)
                {
                    Fallback = getMimeThumbnail(file)
                };
            }

            private static bool hasPreview(IBundle file)
            {
                return file.Artefacts.Any(artefact =>
                    artefact.Info.Type == FileManagementTds.Constants.ArtefactTypes.Thumbnail);
            }

            /// <summary>
            /// When the file subject reports that it does not exist, the generic octet-stream icon
            /// is used; otherwise the type is derived from the subject's file name.
            /// </summary>
            private static Thumbnail getMimeThumbnail(IFile file)
            {
                if (file.Subject.Exists == false)
                    return new MimeThumbnail(WelroMex.Shared.Thumbnail.MimeThumbnail.FromType("application/octet-stream"));
                
                return new MimeThumbnail(WelroMex.Shared.Thumbnail.MimeThumbnail.FromFilename(file.Subject?.Name));
            }

            /// <summary>
            /// eventFilter accepts every event, so the full history is mapped.
            /// </summary>
            private void includeHistory(IFile file, FileInformation modelFile)
            {
                modelFile.History = _mapper.Map<HistoryEvent[]>(file.History.Where(eventFilter));
            }

            private bool eventFilter(IHistoryEvent e)
            {
                return true;
            }

            /// <summary>
            /// Maps all of the file's metadata, then narrows it to the page's fields.
            /// </summary>
            private void includeMetadata(IIndexingPage page, IFile file, FileInformation model)
            {
                model.Metadata =
                    _mapper.Map<IEnumerable<MetadataItemModel>>(file.Metadata)
                        .ToArray();
                
                usePageMetadata(page, model);
            }

            /// <summary>
            /// Keeps only entries whose Id equals a page field name and gives each the field's
            /// display name, in the file's order. For example, file entries a, b and c with a
            /// single page field b shown as "Beta" leave one entry, b, named "Beta".
            /// </summary>
            private void usePageMetadata(IIndexingPage page, FileInformation modelFile)
            {
                var fields = page.Fields;
                var list = new List<MetadataItemModel>();

                foreach (var item in modelFile.Metadata)
                {
                    var field = fields.FirstOrDefault(f => f.FieldName == item.Id);
                    if (field != null)
                    {
                        item.Name = field.DisplayName;
                        list.Add(item);
                    }
                }

                modelFile.Metadata = list.ToArray();
            }

            /// <summary>
            /// Both the user Id and name come from the event's user string, and both the event Id
            /// and name come from its type. Comments are read from the "comments" entry only when
            /// it is a single-valued item; otherwise they are null.
            /// </summary>
            private WelroMex.MVC.Models.RIA.IndexingHistoryEventInstance GetHistoryModel(IHistoryEvent historyEvent)
            {
                return new WelroMex.MVC.Models.RIA.IndexingHistoryEventInstance
                {
                    Timestamp = historyEvent.Timestamp.ToDateTimeOffset(),
                    User = new WelroMex.MVC.Models.RIA.IndexingUserModel
                    {
                        Id = historyEvent.User,
                        Name = historyEvent.User
                    },
                    Event = new WelroMex.MVC.Models.RIA.IndexingHistoryEventModel
                    {
                        Id = historyEvent.Type,
                        Name = historyEvent.Type
                    },
                    Comments = (historyEvent.Metadata["comments"] as SingleMetadataItem)?.Value
                };
            }
        }
    }
}
