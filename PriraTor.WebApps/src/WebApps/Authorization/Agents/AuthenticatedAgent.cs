namespace PriraTor.WebApps.Authorization.Agents
{
    /// <summary>
    /// Any signed-in principal.
    /// </summary>
    public class AuthenticatedAgent : IAgent
    {
        public AuthenticatedAgent(string authenticationType)
        {
            AuthenticationType = authenticationType;
        }

        /// <summary>
        /// The authentication type the permission was written for; null for any.
        /// </summary>
        public string AuthenticationType { get; }
    }
}
