using System.DirectoryServices.AccountManagement;

namespace WelroMex.Injection
{
    /// <summary>
    /// Provides common operations for Active Directory PrincipalContext, UserPrincipal & GroupPrincipal objects.
    /// </summary>
    public interface IActiveDirectoryFacade
    {
        /// <summary>
        /// Creates a context wrapper for searching a domain in the directory. The active directory context had abstract because it 
        /// may be a directory other than AD.
        /// </summary>
        /// <param name="contextType"></param>
        /// <param name="address"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        PrincipalContext CreateContext(ContextType contextType, string address, string username, string password);

        /// <summary>
        /// Produces a user matching the identity
        /// </summary>
        /// <param name="context">The search context</param>
        /// <param name="username"> The username under search</param>
        /// <returns></returns>
        UserPrincipal FindByIdentity(PrincipalContext context, string username);
    }
}
