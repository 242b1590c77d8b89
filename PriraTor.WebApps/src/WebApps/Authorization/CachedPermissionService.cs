using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using PriraTor.WebApps.Authentication;

namespace PriraTor.WebApps.Authorization
{
    /// <summary>
    /// Remembers the answers of the wrapped service for as long as this instance lives (the site
    /// registers it per lifetime scope). Decisions are kept per principal instance, so another
    /// principal is always asked afresh, and they go with the principal when it is collected.
    /// </summary>
    public class CachedPermissionService : IPermissionsService
    {
        private readonly IPermissionsService _inner;

        private readonly ConditionalWeakTable<IPrincipal, ConcurrentDictionary<(string, string), bool>> _decisions =
            new ConditionalWeakTable<IPrincipal, ConcurrentDictionary<(string, string), bool>>();

        private readonly ConcurrentDictionary<(string, string), IReadOnlyList<UserSummary>> _authorized =
            new ConcurrentDictionary<(string, string), IReadOnlyList<UserSummary>>();

        public CachedPermissionService(IPermissionsService inner)
        {
            _inner = inner;
        }

        public bool Authorize(IPrincipal principal, string resource, string operation)
        {
            if (principal == null)
            {
                return _inner.Authorize(null, resource, operation);
            }

            var decisions = _decisions.GetValue(principal, _ => new ConcurrentDictionary<(string, string), bool>());

            return decisions.GetOrAdd((resource, operation), key => _inner.Authorize(principal, key.Item1, key.Item2));
        }

        public IEnumerable<UserSummary> Authorized(string resource, string operation)
        {
            return _authorized.GetOrAdd((resource, operation), key => _inner.Authorized(key.Item1, key.Item2).ToList());
        }
    }
}
