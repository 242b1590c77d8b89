using System.Collections.Generic;
using System.Security.Principal;
using PriraTor.WebApps.Authentication;

namespace PriraTor.WebApps.Authorization
{
    /// <summary>
    /// Answers whether a principal may perform an operation on a resource, and which users may.
    /// Resources and operations are URIs (see the Contracts namespaces).
    /// </summary>
    public interface IPermissionsService
    {
        bool Authorize(IPrincipal principal, string resource, string operation);

        IEnumerable<UserSummary> Authorized(string resource, string operation);
    }
}
