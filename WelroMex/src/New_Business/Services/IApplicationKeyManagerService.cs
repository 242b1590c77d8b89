using System.Linq;
using System.Security.Principal;

namespace WelroMex.New_Business.Services
{
    public interface IApplicationKeyManagerService
    {
        /// <summary>
        /// Returns an IQueryable, so filters are applied before the keys are enumerated.
        /// </summary>
        IQueryable<IApplicationKey> GetKeys();

        /// <summary>
        /// Create a key for the user
        /// </summary>
        /// <returns></returns>
        IApplicationKey Create(IPrincipal user);

        /// <summary>
        /// Delete a key with the supplied id
        /// </summary>
        /// <param name="key">Id of key to remove</param>
        void Delete(string key);
    }
}
