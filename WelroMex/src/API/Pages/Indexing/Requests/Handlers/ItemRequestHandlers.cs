/*
 * Answers the indexing API's item queries from the indexing read model, with file details from
 * file storage where asked. Every handler goes through find or guard, so an item in a queue the
 * user cannot view gets the same 404 as a missing item. The listing loads all unfinished items of
 * the queue, then filters, sorts and pages them in memory, and fetches metadata and history for
 * the page's files in one batch call. detail maps an item to its API model and merges in file
 * metadata and history when they were asked for and found. Releasing a claim is sent as a command
 * through the mediator rather than by editing the read model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.API.Contracts.Shared.Metadata;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Commands.Item;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Metadata.Serialization.Mapping;
using WelroMex.API.Pages.Indexing.Models;
using WelroMex.API.Shared.Files.Models;
using WelroMex.API.Shared.Models;
using ItemStatus = PriraTor.WebApps.Indexing.ReadModel.ItemStatus;

namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    /// <summary>
    /// The items of the indexing API: the unfinished items of a queue page by page, one item, its
    /// claim and its thumbnail. Every request needs view access to the item's queue; without it the
    /// item counts as not found.
    /// </summary>
    public class ItemRequestHandlers :
        IRequestHandler<GetItemsInQueueRequest, GetItemsInQueueResponse>,
        IRequestHandler<GetItemRequest, ItemDetail>,
        IRequestHandler<GetItemClaimRequest, Claim>,
        IRequestHandler<ReleaseClaimRequest>,
        IRequestHandler<GetThumbnailRequest, FileResponse>
    {
        /// <summary>
        /// Artefact type that marks a thumbnail, compared for exact equality in the thumbnail
        /// handler.
        /// </summary>
        private const string ThumbnailType = "http://ewa.prirator.com.au/bundle/artefacts/type/thumbnail";
        /// <summary>
        /// Statuses that take an item out of the working set: such items are left out of queue
        /// listings and, unless AllowIndexed is set, hidden from GetItemRequest. Created, Active,
        /// FailedToIndex and Processing items stay listed.
        /// </summary>
        private static readonly ItemStatus[] Finished = { ItemStatus.Completed, ItemStatus.Deleted, ItemStatus.Merged };

        /// <summary>
        /// One mapper, built once from the list and metadata profiles and shared by all instances;
        /// every Map call in this class uses it.
        /// </summary>
        private static readonly IMapper Mapper = new MapperConfiguration(cfg =>
        {
            cfg.AddProfile<IndexingListProfile>();
            cfg.AddProfile<MetadataProfile>();
        }).CreateMapper();

        private readonly IndexingReadContext _read;
        private readonly IFileStorageRepository _files;
        private readonly IPermissionsService _authz;
        /// <summary>
        /// The caller. guard checks this principal's view rights, and its id is compared with a
        /// claim's holder.
        /// </summary>
        private readonly IPrincipal _user;
        private readonly IMediator _mediator;

        public ItemRequestHandlers(IndexingReadContext read, IFileStorageRepository files, IPermissionsService authz, IPrincipal user, IMediator mediator)
        {
            _read = read;
            _files = files;
            _authz = authz;
            _user = user;
            _mediator = mediator;
        }

        /// <summary>
        /// Limit defaults to 100 and is held to 0..100; Sort is "name", "added" or "size", newest or
        /// largest first unless it starts with "+"; Filter keeps items whose file name contains it.
        /// </summary>
        public async Task<GetItemsInQueueResponse> Handle(GetItemsInQueueRequest request, CancellationToken cancellationToken)
        {
            // A request without parameters gets an empty parameters object, so the defaults of
            // that type apply.
            var parameters = request.Parameters ?? new GetItemsInQueueRequestParameters();
            // The queue check runs before any query, so no item data is read for a caller without
            // view rights.
            guard(request.QueueId);

            // All unfinished items of the queue are loaded untracked with their details. The name
            // filter, sorting and paging below then work on this in-memory list.
            var items = await withDetails(_read.Items.AsNoTracking())
                .Where(i => i.Queue.Id == request.QueueId && !Finished.Contains(i.Status))
                .ToListAsync(cancellationToken);

            // Case-insensitive substring match on the file name. An item without a file counts as
            // having an empty name, so it never matches a non-blank filter.
            if (!string.IsNullOrWhiteSpace(parameters.Filter))
                items = items.Where(i => (i.File?.Name ?? "").IndexOf(parameters.Filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

            // A negative offset becomes 0. A limit of 250 becomes 100, -5 becomes 0 (an empty
            // page), and a missing limit becomes 100.
            var offset = Math.Max(0, parameters.Offset ?? 0);
            var limit = Math.Max(0, Math.Min(100, parameters.Limit ?? 100));
            // Sorting runs before paging, so each page is a slice of one order. For example,
            // offset 100 and limit 100 give the 101st to 200th items.
            var page = sort(items, parameters.Sort).Skip(offset).Take(limit).ToList();

            // File details are fetched only when metadata or history is wanted, in one call for
            // the whole page, keyed by file id, and never with artefacts or attachments. A page
            // item whose file the store does not return is given null, and so gets no metadata or
            // history.
            var files = parameters.IncludeMetadata || parameters.IncludeHistory
                ? (await _files.Get(page.Select(i => i.File.Id).ToArray(),
                    new FileDetailInclusions { Metadata = parameters.IncludeMetadata, History = parameters.IncludeHistory, Artefacts = false, Attachments = false },
                    cancellationToken)).ToDictionary(f => f.Id)
                : new Dictionary<Guid, IFile>();

            // Count is taken after the name filter but before paging, so a client can page through
            // the whole match with Offset and Limit.
            return new GetItemsInQueueResponse
            {
                Limit = limit,
                Offset = offset,
                Count = items.Count,
                Items = page.Select(i => detail(i, files.TryGetValue(i.File.Id, out var file) ? file : null, parameters.IncludeMetadata, parameters.IncludeHistory)).ToArray()
            };
        }

        /// <summary>
        /// A finished item is not found unless AllowIndexed is set.
        /// </summary>
        public async Task<ItemDetail> Handle(GetItemRequest request, CancellationToken cancellationToken)
        {
            // find parses the id, loads the item and checks the queue; anything it rejects is a
            // 404.
            var item = await find(request.ItemId, cancellationToken);
            if (!request.AllowIndexed && Finished.Contains(item.Status))
                throw new HttpResponseException(HttpStatusCode.NotFound);

            // Unlike the listing, a single item includes metadata and history unless the request
            // turns them off.
            var includeMetadata = request.IncludeMetadata ?? true;
            var includeHistory = request.IncludeHistory ?? true;
            // When the file lookup returns null, detail leaves metadata and history unset.
            var file = includeMetadata || includeHistory ? _files.Get(item.File.Id) : null;
            return detail(item, file, includeMetadata, includeHistory);
        }

        public async Task<Claim> Handle(GetItemClaimRequest request, CancellationToken cancellationToken)
        {
            var item = await find(request.ItemId, cancellationToken);
            // An item nobody has claimed answers 404 rather than an empty claim.
            if (item.Claimed == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);
            return Mapper.Map<Claim>(item.Claimed);
        }

        /// <summary>
        /// Only the holder of the claim or an administrator may clear it.
        /// </summary>
        public async Task<Unit> Handle(ReleaseClaimRequest request, CancellationToken cancellationToken)
        {
            var item = await find(request.ItemId, cancellationToken);
            if (item.Claimed == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);
            // The claim's user id is compared with the caller's id from the principal. The
            // administrator role check lets an administrator release any claim.
            if (item.Claimed.UserId != PriraTor.WebApps.Util.IdentityHelper.GetUserId(_user) && !_user.IsInRole("http://ewa.prirator.com.au/security/roles/administrator"))
                throw new HttpResponseException(HttpStatusCode.Forbidden);

            // The release goes through the mediator as a command instead of editing the untracked
            // item loaded above.
            await _mediator.Send(new ReleaseClaimCommand(item.Id), cancellationToken);
            return Unit.Value;
        }

        /// <summary>
        /// The item's thumbnail artefact; not found while it has none.
        /// </summary>
        public async Task<FileResponse> Handle(GetThumbnailRequest request, CancellationToken cancellationToken)
        {
            var item = await find(request.ItemId, cancellationToken);
            // A file missing from storage and a file without a thumbnail artefact both give 404.
            // When there are several thumbnails, the first is used.
            var file = _files.Get(item.File.Id) ?? throw new HttpResponseException(HttpStatusCode.NotFound);
            var thumbnail = file.Artefacts.FirstOrDefault(a => a.Info.Type == ThumbnailType) ?? throw new HttpResponseException(HttpStatusCode.NotFound);

            // The artefact's stream is handed to the response unread. The content type comes from
            // the artefact's name, falling back to a .png name when it has none.
            return new FileResponse
            {
                Data = thumbnail.Open(),
                Name = thumbnail.Info.Name,
                ContentType = System.Web.MimeMapping.GetMimeMapping(thumbnail.Info.Name ?? "thumbnail.png")
            };
        }

        /// <summary>
        /// Eager-loads everything the handlers and detail read: the queue for guard; the file for
        /// its id, name and size; the claim; and both processor lists with their stages, plus the
        /// pre-processors' jobs.
        /// </summary>
        private static IQueryable<ItemDto> withDetails(IQueryable<ItemDto> items) =>
            items
                .Include(i => i.Queue)
                .Include(i => i.File)
                .Include(i => i.Claimed)
                .Include(i => i.PreProcessors).ThenInclude(p => p.Stages).ThenInclude(s => s.Jobs)
                .Include(i => i.Processors).ThenInclude(p => p.Stages);

        private async Task<ItemDto> find(string itemId, CancellationToken ct)
        {
            // A malformed id is a 404, the same as an unknown one.
            if (!Guid.TryParse(itemId, out var id))
                throw new HttpResponseException(HttpStatusCode.NotFound);

            // The queue check has to run after loading, because the queue is only known from the
            // item.
            var item = await withDetails(_read.Items.AsNoTracking()).FirstOrDefaultAsync(i => i.Id == id, ct)
                       ?? throw new HttpResponseException(HttpStatusCode.NotFound);
            guard(item.Queue.Id);
            return item;
        }

        private void guard(Guid queueId)
        {
            // A refusal is reported as 404, not 403, so a caller without rights cannot tell a
            // hidden queue's items from missing ones.
            if (!_authz.Authorize(_user, IndexingResource.ForQueue(queueId), IndexingOperations.Queue.View))
                throw new HttpResponseException(HttpStatusCode.NotFound);
        }

        private static IEnumerable<ItemDto> sort(IEnumerable<ItemDto> items, string sort)
        {
            // Only a leading '+' means ascending; '-' or no sign means descending. For example,
            // '+size' sorts smallest first and 'name' sorts Z to A, while null or an unknown key
            // such as 'date' sorts by Added, newest first.
            var ascending = sort != null && sort.StartsWith("+");
            switch (sort?.TrimStart('+', '-'))
            {
                case "name":
                    return ascending ? items.OrderBy(i => i.File?.Name) : items.OrderByDescending(i => i.File?.Name);
                case "size":
                    // Items without a file have a null size, which OrderBy puts first and
                    // OrderByDescending puts last.
                    return ascending ? items.OrderBy(i => i.File?.Size) : items.OrderByDescending(i => i.File?.Size);
                default:
                    return ascending ? items.OrderBy(i => i.Added) : items.OrderByDescending(i => i.Added);
            }
        }

        private static ItemDetail detail(ItemDto item, IFile file, bool includeMetadata, bool includeHistory)
        {
            // The profiles map the item. Name and size are then copied from the item's file by
            // hand, with size 0 when the item has no file.
            var model = Mapper.Map<ItemDetail>(item);
            model.File.Name = item.File?.Name;
            model.File.Size = item.File?.Size ?? 0;
            // Metadata and history come only from the storage file and only when asked for;
            // otherwise the mapped defaults remain.
            if (file != null && includeMetadata && file.Metadata != null)
                model.File.Metadata = Mapper.Map<IEnumerable<MetadataItemModel>>(file.Metadata).ToArray();
            if (file != null && includeHistory)
                model.File.History = Mapper.Map<HistoryEvent[]>(file.History);
            return model;
        }
    }
}
