using System.DirectoryServices.AccountManagement;

namespace WelroMex.Authentication
{
    // This interface has been put in place to facilitate unit testing for the active directory sections of code - that cannot be facilitated using non-domain machines (for the moment at least!)
    public interface IActiveDirectoryFacade
    {
        /// <summary>
        /// Active Directory calls sit behind this interface so callers can be tested on machines
        /// that are not joined to a domain.
        /// </summary>
        PrincipalContext CreateContext(ContextType contextType, string server, string username, string password, string container);
        /// <summary>
        /// PrincipalContext is IDisposable, so the caller that created it owns its disposal.
        /// </summary>
        UserPrincipal FindByIdentity(PrincipalContext context, string username);
    }
}
