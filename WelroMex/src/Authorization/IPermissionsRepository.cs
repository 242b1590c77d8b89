/*
 * Returns the platform Permission entries that apply to a given resource string.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Authorization;

namespace WelroMex.Authorization
{
    public interface IPermissionsRepository
    {
        IEnumerable<Permission> ForResource(string resource);
    }
}
