/*
 * MediatR commands on indexing items, with one handler class for all of them. Each handler loads
 * or creates Item aggregates through the repository, calls a domain method and commits the unit of
 * work once. Items are looked up with get, which throws when the repository has no such id, so a
 * bad id fails before anything is committed. What each change does is up to the Item methods; the
 * handlers only choose the method and commit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;

namespace PriraTor.WebApps.Indexing.Domain.Commands.Item
{
    using Item = PriraTor.WebApps.Indexing.Domain.Item.Item;

    /// <summary>
    /// Makes an item for a stored file in a queue; answers the new item's id.
    /// </summary>
    public class CreateItemCommand : IRequest<Guid>
    {
        public CreateItemCommand(string user, Guid queueId, Guid fileId)
        {
            User = user;
            QueueId = queueId;
            FileId = fileId;
        }

        public string User { get; }
        public Guid QueueId { get; }
        public Guid FileId { get; }
    }

    /// <summary>
    /// Claims an item for a user; answers false when another user holds it (unless forced).
    /// </summary>
    public class ClaimItemCommand : IRequest<bool>
    {
        public ClaimItemCommand(Guid itemId, string userId, bool force = false, bool locking = false)
        {
            ItemId = itemId;
            UserId = userId;
            Force = force;
            Locking = locking;
        }

        public Guid ItemId { get; }
        public string UserId { get; }

        /// <summary>
        /// Takes the claim over from another user.
        /// </summary>
        public bool Force { get; }

        public bool Locking { get; }
    }

    public class ReleaseClaimCommand : IRequest
    {
        public ReleaseClaimCommand(Guid itemId)
        {
            ItemId = itemId;
        }

        public Guid ItemId { get; }
    }

    /// <summary>
    /// Marks an item's pre-processing as finished.
    /// </summary>
    public class IndexItemCommand : IRequest
    {
        public IndexItemCommand(Guid itemId)
        {
            ItemId = itemId;
        }

        public Guid ItemId { get; }
    }

    /// <summary>
    /// Puts an item (back) into its queue for work.
    /// </summary>
    public class EnqueueItemCommand : IRequest
    {
        public EnqueueItemCommand(Guid itemId)
        {
            ItemId = itemId;
        }

        public Guid ItemId { get; }
    }

    public class MoveItemCommand : IRequest
    {
        public MoveItemCommand(Guid itemId, Guid queueId, string user)
        {
            ItemId = itemId;
            QueueId = queueId;
            User = user;
        }

        public Guid ItemId { get; }
        public Guid QueueId { get; }
        public string User { get; }
    }

    /// <summary>
    /// Makes an item, in the source item's queue, for each of the files split off its file;
    /// answers the new items' ids.
    /// </summary>
    public class SplitItemCommand : IRequest<Guid[]>
    {
        public SplitItemCommand(Guid sourceId, Guid[] fileIds, string user)
        {
            SourceId = sourceId;
            FileIds = fileIds;
            User = user;
        }

        public Guid SourceId { get; }
        public Guid[] FileIds { get; }
        public string User { get; }
    }

    internal class ItemCommandHandlers :
        IRequestHandler<CreateItemCommand, Guid>,
        IRequestHandler<ClaimItemCommand, bool>,
        IRequestHandler<ReleaseClaimCommand>,
        IRequestHandler<IndexItemCommand>,
        IRequestHandler<EnqueueItemCommand>,
        IRequestHandler<MoveItemCommand>,
        IRequestHandler<SplitItemCommand, Guid[]>
    {
        private readonly IRepository<IDomainEvent> _repository;

        public ItemCommandHandlers(IRepository<IDomainEvent> repository)
        {
            _repository = repository;
        }

        public async Task<Guid> Handle(CreateItemCommand request, CancellationToken cancellationToken)
        {
            // The item is added before Commit so that the commit includes it. Its id is read from
            // the item itself.
            var item = Item.Create(request.QueueId, request.FileId, request.User);
            _repository.Add(item);
            await _repository.UnitOfWork.Commit(cancellationToken);
            return item.Id;
        }

        public async Task<bool> Handle(ClaimItemCommand request, CancellationToken cancellationToken)
        {
            var item = get(request.ItemId);
            // With Force, whatever claim the item has is released before claiming; this is how a
            // claim held by another user is taken over.
            if (request.Force)
                item.ReleaseClaim();
            // A refused claim returns false without Commit, so nothing from this request is saved,
            // not even the release made for Force.
            if (!item.Claim(request.UserId))
                return false;
            await _repository.UnitOfWork.Commit(cancellationToken);
            return true;
        }

        public Task<Unit> Handle(ReleaseClaimCommand request, CancellationToken cancellationToken) =>
            change(request.ItemId, item => item.ReleaseClaim(), cancellationToken);

        public Task<Unit> Handle(IndexItemCommand request, CancellationToken cancellationToken) =>
            change(request.ItemId, item => item.Index(), cancellationToken);

        public Task<Unit> Handle(EnqueueItemCommand request, CancellationToken cancellationToken) =>
            change(request.ItemId, item => item.Enqueue(), cancellationToken);

        public Task<Unit> Handle(MoveItemCommand request, CancellationToken cancellationToken) =>
            change(request.ItemId, item => item.MoveTo(request.QueueId, request.User), cancellationToken);

        public async Task<Guid[]> Handle(SplitItemCommand request, CancellationToken cancellationToken)
        {
            var source = get(request.SourceId);
            var items = new Guid[request.FileIds.Length];
            for (var i = 0; i < request.FileIds.Length; i++)
            {
                // Each split item goes into the source's queue and is indexed and enqueued before
                // any commit, so it starts ready for work. items[i] is always the item made for
                // FileIds[i].
                var split = Item.Create(source.QueueId, request.FileIds[i], request.User);
                split.Index();
                split.Enqueue();
                _repository.Add(split);
                items[i] = split.Id;
            }

            // The source gets the split ids only after all of them exist, and one Commit then
            // saves the new items and the source's change together. With an empty FileIds no item
            // is made and SplitInto receives an empty array.
            source.SplitInto(items, request.User);
            await _repository.UnitOfWork.Commit(cancellationToken);
            return items;
        }

        /// <summary>
        /// The repository answers null for an unknown id. Turning that into an
        /// InvalidOperationException gives every handler the same error before any change is made.
        /// </summary>
        private Item get(Guid itemId) =>
            _repository.Get<Item>(itemId) ?? throw new InvalidOperationException($"Item {itemId} does not exist");

        /// <summary>
        /// Shared by the handlers that change one existing item and return nothing: load the item,
        /// apply the change, commit, then return Unit.Value.
        /// </summary>
        private async Task<Unit> change(Guid itemId, Action<Item> change, CancellationToken cancellationToken)
        {
            change(get(itemId));
            await _repository.UnitOfWork.Commit(cancellationToken);
            return Unit.Value;
        }
    }
}
