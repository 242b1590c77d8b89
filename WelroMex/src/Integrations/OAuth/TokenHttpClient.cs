/*
 * Requests OAuth tokens by posting a form-encoded body to one token endpoint, sending the client
 * id and secret as HTTP Basic credentials, and turns the JSON reply into a Token. Each
 * FetchTokensAsync call resets the Accept and Authorization headers on the one shared HttpClient
 * before posting. It then branches on status: 200 is read as an AccessTokenResponse and mapped
 * onto a Token with a computed expiry and string-valued extra properties, 400 is read as an
 * ErrorResponse and mapped onto the Token's error fields, and any other status throws.
 * Construction also widens the process-wide TLS protocol set, and Dispose releases the HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;

namespace WelroMex.Integrations.OAuth
{
    /// <summary>
    /// Minimal HTTP client specifically for fetching tokens in order to avoid any OAuth2 client circular dependencies.
    /// </summary>
    /// <example>
    /// using WelroMex.Integrations.OAuth;
    /// using (var client = new TokenHttpClient(new Uri("https://example.com/oauth2/token")))
    /// {
    ///     Token result = await client.FetchTokensAsync(new OAuthClient("client_id", "client_secret"), request_body);
    ///     if (result.IsSuccess)
    ///       Console.WriteLine(result.AccessToken);
    /// }
    /// </example>
    internal class TokenHttpClient : IDisposable
    {
        /// <summary>
        /// One HttpClient lives as long as this object, and its default headers are rewritten by
        /// every fetch, so they carry the credentials of the most recent call.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly ILogger _logger = Log.ForContext<TokenHttpClient>();

        public Uri EndpointAddress { get; }

        /// <summary>
        /// Initialises a new instance of the <see cref="WelroMex.Integrations.OAuth.TokenHttpClient"/> class.
        /// </summary>
        /// <param name="endpoint_address">The token service an endpoint address.</param>
        /// <exception cref="ArgumentNullException">
        /// If endpoint_address is <code>null</code>.
        /// </exception>
        public TokenHttpClient(Uri endpoint_address)
        {
            // Rejecting null here means every later post has a real address to send to.
            EndpointAddress = endpoint_address ?? throw new ArgumentNullException("endpoint_address");
            _httpClient = new HttpClient();

            // Runs once per instance, so each new client re-checks the global protocol set.
            ConfigureTls();
        }

        private void ConfigureTls()
        {

            // The AND test is true only when the Tls11 bit is already present, and the OR adds it
            // without dropping any protocols already enabled. SecurityProtocol is static, so the
            // change applies to the whole process.
            if ((ServicePointManager.SecurityProtocol & SecurityProtocolType.Tls11) != SecurityProtocolType.Tls11)
            {
                _logger.Debug("Adding TLS 1.1 to allowed security protocols");
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11;
            }

            if ((ServicePointManager.SecurityProtocol & SecurityProtocolType.Tls12) != SecurityProtocolType.Tls12)
            {
                _logger.Debug("Adding TLS 1.2 to allowed security protocols");
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }
        }

        /// <summary>
        /// Encodes the UTF-8 bytes as Base64, e.g. "a:b" becomes "YTpi".
        /// </summary>
        private static string Base64Encode(string value)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Fetches tokens asynchronously.
        /// </summary>
        /// <param name="client">The OAuth2 client.</param>
        /// <param name="request_body">The request body parameters.</param>
        /// <returns>The token result.</returns>
        public async Task<Token> FetchTokensAsync(OAuthClient client, Dictionary<string, string> request_body)
        {
            // Clearing first stops repeated calls from piling up duplicate Accept values.
            _httpClient.DefaultRequestHeaders.Accept.Clear();
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // The Basic scheme joins the id and secret with a colon before encoding.
            string token_credentials = Base64Encode(client.ClientId + ":" + client.ClientSecret);
            // Removing the old value first matters because TryAddWithoutValidation would otherwise
            // append a second Authorization value.
            _httpClient.DefaultRequestHeaders.Remove("Authorization");
            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "Basic " + token_credentials);

            _logger.Information($"Fetching tokens: POST {EndpointAddress}");
            // Each dictionary entry becomes a URL-encoded form field. ConfigureAwait(false) lets
            // the continuation run without the caller's synchronisation context.
            HttpResponseMessage responseMessage = await _httpClient.PostAsync(EndpointAddress, new FormUrlEncodedContent(request_body)).ConfigureAwait(false);
            if (responseMessage.StatusCode == HttpStatusCode.OK)
            {
                // Use the response date header to calculate the access token expiration date on the HTTP client side
                DateTime response_date = responseMessage.Headers.Date.GetValueOrDefault(DateTime.Now).LocalDateTime;
                AccessTokenResponse access_token_response;
                using (var content_stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false))
                {
                    _logger.Debug("Deserialising access token response");
                    // The StreamReader inside DeserializeJsonResponse also disposes this stream,
                    // so the outer using only guards the case where it throws first.
                    access_token_response = DeserializeJsonResponse<AccessTokenResponse>(content_stream);
                }

                // ExpiresAt stays unset here and is filled only when the server sends expires_in.
                Token token = new Token
                {
                    AccessToken = access_token_response.AccessToken,
                    TokenType = access_token_response.TokenType,
                    RefreshToken = access_token_response.RefreshToken,
                    Scope = access_token_response.Scope
                };

                // For example, a Date header of 10:00:00 with expires_in 3600 gives ExpiresAt
                // 11:00:00 local time. Without a Date header, the local clock at this point is
                // used instead.
                if (access_token_response.ExpiresIn.HasValue)
                    token.ExpiresAt = response_date.AddSeconds(access_token_response.ExpiresIn.Value);

                // Fields the response model does not map are carried over so callers can still
                // read them.
                CopyAdditionalPropertiesToToken(access_token_response.AdditionalProperties, token);

                return token;
            }
            else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
            {
                // Grab the error response details
                ErrorResponse error_response;
                using (var content_stream = await responseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false))
                {
                    _logger.Debug("Deserialising error response");
                    error_response = DeserializeJsonResponse<ErrorResponse>(content_stream);
                }

                // Map the token endpoint error_response properties onto the token properties
                return new Token
                {
                    ErrorCode = error_response.Error,
                    ErrorDescription = error_response.ErrorDescription,
                    ErrorUri = error_response.ErrorUri
                };
            }

            // Any status other than 200 or 400 ends here, e.g. "Fetch tokens error - Unauthorized
            // [401]".
            throw new Exception($"Fetch tokens error - {responseMessage.ReasonPhrase} [{(int)responseMessage.StatusCode}]");
        }

        /// <summary>
        /// Deserialises the JSON response.
        /// </summary>
        /// <typeparam name="TModel">The model type.</typeparam>
        /// <param name="content_stream">Content stream.</param>
        /// <returns>The deserialized Model</returns>
        private TModel DeserializeJsonResponse<TModel>(System.IO.Stream content_stream)
        {
            // Disposing the reader also disposes the response stream passed in.
            using (var reader = new System.IO.StreamReader(content_stream))
            {
                using (var json_text_reader = new JsonTextReader(reader))
                {
                    // A fresh serializer with default settings is built for each response.
                    var serializer = new JsonSerializer();

                    return serializer.Deserialize<TModel>(json_text_reader);
                }
            }
        }

        private void CopyAdditionalPropertiesToToken(Dictionary<string, object> additionalProperties, Token token)
        {
            // A null or empty map leaves token.AdditionalProperties as it was, rather than setting
            // an empty dictionary.
            if (additionalProperties != null && additionalProperties.Count > 0)
            {
                token.AdditionalProperties = new Dictionary<string, string>();
                foreach (KeyValuePair<string, object> entry in additionalProperties)
                {
                    _logger.Debug($"Adding additional property '{entry.Key}' to token");
                    // Non-null values become their ToString text, and null stays null. Keys come
                    // from a dictionary, so Add never meets a duplicate.
                    token.AdditionalProperties.Add(entry.Key, entry.Value == null ? null : entry.Value.ToString());
                }
            }
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The IsDisposed flag makes a second Dispose call do nothing. The HttpClient is released
        /// only on the explicit path, where disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    _httpClient.Dispose();
                }

                IsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
