using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.PriraTorServer;

namespace PriraTor.WebApps.Integrations.PriraTor
{
    /// <summary>
    /// The configured PriraTor server instances and pools, and the routes the servers offer.
    /// </summary>
    public interface IPriraTorServerService
    {
        IEnumerable<Instance> GetInstances();

        /// <summary>
        /// Null when no instance has the id.
        /// </summary>
        Task<Instance> GetInstance(Guid id);

        /// <summary>
        /// Stores a new instance under a new id and returns that id.
        /// </summary>
        Task<Guid> CreateInstance(Instance instance);

        Task UpdateInstance(Guid id, Instance instance);

        Task RemoveInstance(Guid id);

        Task<IEnumerable<Route>> GetRoutes(Guid instanceId, CancellationToken cancellationToken);

        /// <summary>
        /// Asks a server that need not be configured (e.g. to test an address and key).
        /// </summary>
        Task<IEnumerable<Route>> GetRoutes(Uri address, string key, CancellationToken cancellationToken);

        /// <summary>
        /// Null when no usable pool has the id.
        /// </summary>
        Task<Pool> GetPool(Guid id, CancellationToken cancellationToken);
    }
}
