using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Indexing.ReadModel
{
    /// <summary>
    /// Writes events of the indexing event store into the read model.
    /// </summary>
    public interface IReadProjector
    {
        /// <summary>
        /// The last event projected; null when none has been.
        /// </summary>
        Task<Guid?> Position(CancellationToken cancellationToken);

        /// <summary>
        /// Applies the events in order and moves the position to the last of them, all or nothing.
        /// </summary>
        Task Project(IReadOnlyList<IDomainEvent> events, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Creates or upgrades the read model database.
    /// </summary>
    public interface IReadBootstrap
    {
        Task CreateOrUpgrade(CancellationToken cancellationToken);
    }
}
