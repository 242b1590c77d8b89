/*
 * Splits authorization into a selector and a worker. IPermissionExecutor says whether it handles a
 * resource-and-operation pair and creates an instance, which then checks one principal or lists
 * every authorized user.
 */
using System.Collections.Generic;
using System.Security.Principal;
using PriraTor.WebApps.Authentication;

namespace WelroMex.Authorization
{
    internal interface IPermissionExecutor
    {
        bool Handles(string resource, string operation);
        IPermissionExecutorInstance CreateInstance();
    }

    internal interface IPermissionExecutorInstance
    {
        bool Authorize(IPrincipal principal, string resource, string operation);
        IEnumerable<UserSummary> Authorized(string resource, string operation);
    }
}
