/*
 * Merges several items into one target item through the repository. The handler loads the target,
 * marks each source as merged into it, then tells the target which sources it absorbed. All of
 * these changes are saved with one Commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;

namespace PriraTor.WebApps.Indexing.Domain.Commands
{
    using DomainItem = PriraTor.WebApps.Indexing.Domain.Item.Item;

    /// <summary>
    /// Records that the source items were merged into the target item: the target keeps working,
    /// the sources leave their queues.
    /// </summary>
    public class MergeItemCommand : IRequest
    {
        public MergeItemCommand(Guid targetId, IEnumerable<Guid> sources)
        {
            TargetId = targetId;
            // ToArray reads the sequence once, so the handler never enumerates a lazy sequence
            // again. A null sequence throws here.
            Sources = sources.ToArray();
        }

        public Guid TargetId { get; }
        public Guid[] Sources { get; }
    }

    internal class MergeItemCommandHandler : IRequestHandler<MergeItemCommand>
    {
        private readonly IRepository<IDomainEvent> _repository;

        public MergeItemCommandHandler(IRepository<IDomainEvent> repository)
        {
            _repository = repository;
        }

        public async Task<Unit> Handle(MergeItemCommand request, CancellationToken cancellationToken)
        {
            var target = _repository.Get<DomainItem>(request.TargetId) ?? throw new InvalidOperationException($"Item {request.TargetId} does not exist");
            foreach (var sourceId in request.Sources)
            {
                // An unknown source throws before Commit, so the changes already made to earlier
                // sources are never committed.
                var source = _repository.Get<DomainItem>(sourceId) ?? throw new InvalidOperationException($"Item {sourceId} does not exist");
                source.MergeInto(target.Id);
            }

            target.Merge(request.Sources);
            await _repository.UnitOfWork.Commit(cancellationToken);
            return Unit.Value;
        }
    }
}
