/*
 * Resolves a target id to the enabled instances that can receive work. If the id names a pool, the
 * result is the pool's members, in pool order, that are enabled instances. Otherwise it is the
 * enabled instance with that id. An empty result throws instead of being returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Integrations.PriraTor
{
    /// <summary>
    /// A target is a pool (its enabled members, in order, standing in for each other) or a single
    /// enabled instance.
    /// </summary>
    internal static class PriraTorTargets
    {
        public static async Task<IList<Instance>> Resolve(IPriraTorServerService service, Guid targetId, CancellationToken cancellationToken)
        {
            var instances = service.GetInstances().Where(i => !i.Disabled).ToList();
            var pool = await service.GetPool(targetId, cancellationToken).ConfigureAwait(false);
            // For example, pool members [A, B, C] with B disabled or unknown give [A, C]. A pool
            // with null members counts as having none.
            var candidates = pool != null
                ? (pool.Members ?? new Guid[0]).Select(id => instances.FirstOrDefault(i => i.Id == id)).Where(i => i != null).ToList()
                : instances.Where(i => i.Id == targetId).ToList();

            if (!candidates.Any())
            {
                throw new InvalidOperationException($"PriraTor server target {targetId} is not an enabled instance or a pool with enabled members");
            }

            return candidates;
        }
    }
}
