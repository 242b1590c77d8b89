namespace WelroMex.Injection
{
    using System.Security.Principal;

    internal class ActiveDirectoryIdentity : IIdentity
    {
        /// <summary>
        /// Service constructor.
        /// </summary>
        /// <param name="name"> The name identifier for this indentity </param>
        public ActiveDirectoryIdentity(string name)
        {
            Name = name;
            // Starts unauthenticated; only code in this assembly can rename it or set
            // IsAuthenticated, through the internal setters.
            IsAuthenticated = false;
        }

        public string Name { get; internal set; }

        /// <inheritdoc />
        public string AuthenticationType => "Active Directory";

        /// <inheritdoc />
        public bool IsAuthenticated { get; internal set; }
    }
}
