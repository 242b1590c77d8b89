/*
 * Manages application keys. Keys can be queried, created for a given principal, or deleted by key
 * string.
 */
using System.Linq;
using System.Security.Principal;

namespace WelroMex.Authentication.ApplicationKeys
{
    public interface IApplicationKeyManagerService
    {
        IQueryable<IApplicationKey> GetKeys();
        IApplicationKey Create(IPrincipal user);
        void Delete(string key);
    }
}
