using System.Collections.Generic;

namespace WelroMex.Integrations.OAuth
{
    /// <summary>
    /// Client registration data used to build token requests; Username and Password are carried but
    /// not sent by AuthorisationCodeFlow.
    /// </summary>
    public class OAuthClient
    {
        /// <summary>
        /// Gets or sets the client ID.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the client secret.
        /// </summary>
        public string ClientSecret { get; set; }

        /// <summary>
        /// Gets or sets the redirect URI.
        /// </summary>
        public System.Uri RedirectUri { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the scope.
        /// </summary>
        public IEnumerable<string> Scope { get; set; }
    }
}
