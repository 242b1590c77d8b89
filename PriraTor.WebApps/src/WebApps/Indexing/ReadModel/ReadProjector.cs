/*
 * Projects domain events into a relational read model and records progress in a single named
 * position row. Subclasses supply the database context through CreateContext, which each Position
 * and Project call uses to open and dispose its own context. Position reports the id of the last
 * projected event. Project applies a batch and advances that row in the same transaction, so
 * either the whole batch lands with its position or none of it does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Common.Domain;
using Serilog;

namespace PriraTor.WebApps.Indexing.ReadModel
{
    /// <summary>
    /// Projects a batch of events in one transaction of its own read context, together with the
    /// new position, so that a failed batch is projected again from its first event.
    /// </summary>
    public abstract class ReadProjector : IReadProjector
    {
        /// <summary>
        /// Name of the only position row this projector reads and writes; both Position and Project
        /// look it up by this name.
        /// </summary>
        internal const string PositionName = "read";

        private readonly ILogger _logger = Log.ForContext<ReadProjector>();

        protected abstract IndexingReadContext CreateContext();

        public async Task<Guid?> Position(CancellationToken cancellationToken)
        {
            using (var context = CreateContext())
            {
                // The row is only read, so it is not tracked. When nothing has been projected yet
                // there is no row, and the caller gets a null id.
                var position = await context.Positions.AsNoTracking().FirstOrDefaultAsync(p => p.Name == PositionName, cancellationToken);
                return position?.EventId;
            }
        }

        public async Task Project(IReadOnlyList<IDomainEvent> events, CancellationToken cancellationToken)
        {
            // An empty batch returns before any context is opened, leaving the position unchanged.
            if (!events.Any())
                return;

            using (var context = CreateContext())
            using (var transaction = await context.Database.BeginTransactionAsync(cancellationToken))
            {
                var projection = new ReadProjection(context);
                foreach (var @event in events)
                {
                    _logger.Verbose("Projecting {eventType} {eventId} of {aggregateId}", @event.GetType().Name, @event.Id, @event.AggregateId);
                    await projection.Apply(@event, cancellationToken);
                    // Each event's changes are written inside the transaction before the next
                    // event is applied.
                    await context.SaveChangesAsync(cancellationToken);
                }

                var position = await context.Positions.FirstOrDefaultAsync(p => p.Name == PositionName, cancellationToken);
                // On the first batch there is no position row yet, so one is added under the fixed
                // name.
                if (position == null)
                {
                    position = new ProjectionPositionDto { Name = PositionName };
                    context.Positions.Add(position);
                }

                position.EventId = events.Last().Id;
                // The count accumulates: a stored count of 10 plus a batch of 3 gives 13.
                position.Count += events.Count;
                await context.SaveChangesAsync(cancellationToken);
                // If anything throws before this commit, disposing the transaction discards every
                // event's rows and the position together.
                transaction.Commit();
            }
        }
    }
}
