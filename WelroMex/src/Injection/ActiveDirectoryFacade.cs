/*
 * Passes directory calls straight through to System.DirectoryServices.AccountManagement behind
 * IActiveDirectoryFacade, so callers can substitute the lookup.
 */
using System.DirectoryServices.AccountManagement;

namespace WelroMex.Injection
{
    /// <inheritdoc />
    public class ActiveDirectoryFacade : IActiveDirectoryFacade
    {
        /// <inheritdoc />
        public PrincipalContext CreateContext(ContextType contextType, string address, string username, string password)
        {
            return new PrincipalContext(contextType, address, username, password);
        }

        /// <inheritdoc />
        public UserPrincipal FindByIdentity(PrincipalContext context, string username)
        {
            // Yields null when no user matches the identity.
            return UserPrincipal.FindByIdentity(context, username);
        }
    }
}
