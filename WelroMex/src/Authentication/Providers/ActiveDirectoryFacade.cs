/*
 * Thin wrapper over System.DirectoryServices.AccountManagement. CreateContext passes container
 * before username and password, which is the order the PrincipalContext constructor takes.
 */
using System.DirectoryServices.AccountManagement;

namespace WelroMex.Authentication.Providers
{
    public class ActiveDirectoryFacade : IActiveDirectoryFacade
    {
        public PrincipalContext CreateContext(ContextType contextType, string server, string username, string password, string container)
        {
            return new PrincipalContext(contextType, server, container, username, password);
        }

        public UserPrincipal FindByIdentity(PrincipalContext context, string username)
        {
            return UserPrincipal.FindByIdentity(context, username);
        }
    }
}
