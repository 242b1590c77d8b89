namespace WelroMex.Injection
{
    using System.Security.Principal;

    /// <summary>
    /// Identity object given to a simple primative user principal. This simplification of an identity is mostly used to group users into "authenticated" and "unauthenicated"
    /// as far as authorisation goes.
    /// </summary>
    internal class LocalUserIdentity : IIdentity
    {
        /// <summary>
        /// Service constructor.
        /// </summary>
        /// <param name="usernameFromSystem"></param>
        public LocalUserIdentity(string usernameFromSystem)
        {
            Name = usernameFromSystem;
            // Starts unauthenticated, and only this assembly can set IsAuthenticated. Its type is
            // "Local", which is not the type string the local service checks.
            IsAuthenticated = false;
        }

        /// <inheritdoc />
        public string Name { get; }
        /// <inheritdoc />
        public string AuthenticationType => "Local";
        /// <inheritdoc />
        public bool IsAuthenticated { get; internal set; }
    }
}
