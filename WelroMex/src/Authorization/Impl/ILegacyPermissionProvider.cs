/*
 * Pairs a check of whether a resource is covered with Get, which returns that resource's
 * permissions.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Authorization;

namespace WelroMex.Authorization.Impl
{
    internal interface ILegacyPermissionProvider
    {
        bool ProvidesForResource(string resource);
        IEnumerable<Permission> Get(string resource);
    }
}
