/*
 * Holds one integration's per-session state: credentials, interactive authorisation parameters and
 * client authorisation. Each property goes through one shared lock, so a read never overlaps a
 * write from another thread; the lock does not make read-then-write sequences atomic.
 * SessionIntegrationCredentials is an immutable username and password pair.
 */
using PriraTor.IntegrationServices.Client;

namespace WelroMex.Integrations
{
    public class SessionIntegration
    {
        private SessionIntegrationCredentials _credentials;
        private InteractiveAuthorisationParameters _authorisationParams;
        private ClientAuthorisation _clientAuthorisation;
        /// <summary>
        /// A private lock object, so outside code cannot lock on it and stall these accessors.
        /// </summary>
        private readonly object _syncObject = new object();

        public SessionIntegration(string integrationId)
        {
            IntegrationId = integrationId;
        }

        public string IntegrationId { get; }
        
        public SessionIntegrationCredentials Credentials
        {
            get
            {
                lock (_syncObject) return _credentials;
            }

            set
            {
                lock (_syncObject) _credentials = value;
            }
        }

        public InteractiveAuthorisationParameters AuthorisationParameters
        {
            get
            {
                lock (_syncObject) return _authorisationParams;
            }

            set
            {
                lock (_syncObject) _authorisationParams = value;
            }
        }

        public ClientAuthorisation ClientAuthorisation
        {
            get
            {
                lock (_syncObject) return _clientAuthorisation;
            }

            set
            {
                lock (_syncObject) _clientAuthorisation = value;
            }
        }
    }

    /// <summary>
    /// Immutable once built; to change either value, assign a new object to
    /// SessionIntegration.Credentials.
    /// </summary>
    public class SessionIntegrationCredentials
    {
        public SessionIntegrationCredentials(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; }

        public string Password { get; }
    }
}
