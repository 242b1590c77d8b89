/*
 * Builds OAuth token requests for the authorisation-code and refresh-token grants and sends them
 * to one fixed token endpoint. Each call makes its own form dictionary from the OAuthClient, adds
 * the space-joined scope only when at least one scope is set, and hands it to a short-lived
 * TokenHttpClient that is disposed after the awaited fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelroMex.Integrations.OAuth
{
    public class AuthorisationCodeFlow
    {
        /// <summary>
        /// Gets URI of the token endpoint.
        /// </summary>
        public Uri TokenEndpointUri { get; }

        /// <summary>
        /// Creates new instance of the <see cref="AuthorisationCodeFlow"/> type.
        /// </summary>
        /// <param name="token_endpoint">URI of the token endpoint.</param>
        /// <exception cref="System.ArgumentNullException">Value of token endpoint is null.</exception>
        public AuthorisationCodeFlow(Uri token_endpoint)
        {
            TokenEndpointUri = (token_endpoint ?? throw new ArgumentNullException(nameof(token_endpoint)));
        }

        public async Task<Token> GetTokenFromCodeAsync(OAuthClient client, string authorisationCode)
        {
            // A null client.RedirectUri throws NullReferenceException here, before any request is
            // sent.
            var request = new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" },
                { "code", authorisationCode },
                { "redirect_uri", client.RedirectUri.ToString() },
                { "client_id", client.ClientId },
                { "client_secret", client.ClientSecret }
            };

            // Scopes ["read", "write"] become "read write"; a null or empty scope list sends no
            // scope field.
            if (client.Scope != null && client.Scope.Any()) { request.Add("scope", string.Join(" ", client.Scope)); }

            using (var token_client = new TokenHttpClient(TokenEndpointUri))
            {
                // ConfigureAwait(false) means the method does not resume on the caller's
                // synchronisation context.
                return await token_client.FetchTokensAsync(client, request).ConfigureAwait(false);
            }
        }

        public async Task<Token> RefreshTokenAsync(OAuthClient client, Token token)
        {
            // There is no redirect_uri here, so RedirectUri may be null for refreshes; token must
            // not be null.
            var request = new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", token.RefreshToken },
                { "client_id", client.ClientId },
                { "client_secret", client.ClientSecret }
            };

            if (client.Scope != null && client.Scope.Any()) { request.Add("scope", string.Join(" ", client.Scope)); }

            using (var token_client = new TokenHttpClient(TokenEndpointUri))
            {
                return await token_client.FetchTokensAsync(client, request).ConfigureAwait(false);
            }
        }
    }
}
