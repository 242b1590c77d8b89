/*
 * Picks the first registered executor whose Handles accepts the resource and operation, and
 * creates a fresh instance from it. That instance answers both the yes-or-no check for a principal
 * and the list of users who hold the operation. When no executor matches, the check is denied and
 * the list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;

namespace WelroMex.Authorization.Impl
{
    internal class IntrospectivePermissionsService : IPermissionsService
    {
        private readonly IEnumerable<IPermissionExecutor> _executors;

        public IntrospectivePermissionsService(IEnumerable<IPermissionExecutor> executors)
        {
            _executors = executors;
        }

        public bool Authorize(IPrincipal principal, string resource, string operation)
        {
            // A null resource or operation is refused before any executor is consulted.
            if (resource == null || operation == null) return false;
            var executor = getExecutor(resource, operation);
            return executor != null && executor.CreateInstance().Authorize(principal, resource, operation);
        }

        /// <summary>
        /// The order of the injected executors decides which one wins when several handle the same
        /// pair.
        /// </summary>
        private IPermissionExecutor getExecutor(string resource, string operation) =>
            _executors.FirstOrDefault(e => e.Handles(resource, operation));

        public IEnumerable<UserSummary> Authorized(string resource, string operation) =>
            getExecutor(resource, operation)?.CreateInstance().Authorized(resource, operation)
            ?? Enumerable.Empty<UserSummary>();
    }
}
