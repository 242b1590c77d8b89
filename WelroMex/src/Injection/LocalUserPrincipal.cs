namespace WelroMex.Injection
{
    using System.Security.Principal;

    /// <summary>
    /// A principal implementation for simple user access without additional security requirements.
    /// </summary>
    internal class LocalUserPrincipal : IPrincipal
    {
        /// <summary>
        /// Service constructor.
        /// </summary>
        /// <param name="identity"> The identity for this user. </param>
        public LocalUserPrincipal(LocalUserIdentity identity)
        {
            // Takes a LocalUserIdentity, which starts unauthenticated; the private setter keeps
            // the identity from being swapped later.
            Identity = identity;
        }

        /// <summary>
        /// Role membership is not supported.
        /// </summary>
        /// <param name="role"> The name of the role. </param>
        /// <returns> Always false </returns>
        public bool IsInRole(string role)
        {
            // Role checks always fail, so any role-based authorization denies this principal.
            return false;
        }

        /// <summary>
        /// The identity object - class with identifier.
        /// </summary>
        public IIdentity Identity { get; private set; }
    }
}
