/*
 * Wraps a given identity as a principal whose role check always returns false, so every role test
 * against it fails.
 */
namespace WelroMex.Injection
{
    using System.Security.Principal;

    internal class ActiveDirectoryPrincipal : IPrincipal
    {
        /// <inheritdoc />
        public ActiveDirectoryPrincipal(IIdentity identity)
        {
            // The identity is stored as given, with no null check.
            Identity = identity;
        }

        /// <inheritdoc />
        public bool IsInRole(string role) { return false; }
        /// <inheritdoc />
        public IIdentity Identity { get; private set; }
    }
}
