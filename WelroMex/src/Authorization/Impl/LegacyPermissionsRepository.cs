/*
 * Gathers permission records for a resource by asking every legacy provider that claims it and
 * concatenating their results in provider order.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Authorization;

namespace WelroMex.Authorization.Impl
{
    internal class LegacyPermissionsRepository : IPermissionsRepository
    {
        private readonly IEnumerable<ILegacyPermissionProvider> _providers;

        public LegacyPermissionsRepository(IEnumerable<ILegacyPermissionProvider> providers)
        {
            _providers = providers;
        }

        /// <summary>
        /// A lazy query: providers are consulted each time the result is enumerated, and a resource
        /// no provider claims yields an empty sequence.
        /// </summary>
        public IEnumerable<Permission> ForResource(string resource)
        {
            return _providers
               .Where(p => p.ProvidesForResource(resource))
               .SelectMany(p => p.Get(resource));
        }
    }
}
