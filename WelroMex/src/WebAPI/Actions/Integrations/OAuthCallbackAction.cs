/*
 * Completes an OAuth authorisation-code sign-in in two steps, registered in order. FindIntegration
 * reads the query, decodes the state and resolves the session's integration, leaving it and the
 * code in instance fields. ExchangeCode uses those fields to request the token and store it.
 * Refusals, failed exchanges and success are all answered as small HTML pages.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PriraTor.IntegrationServices.Client;
using Serilog;
using WelroMex.Integrations;
using WelroMex.Integrations.OAuth;
using WelroMex.Session;
using WelroMex.WebAPI.Core;

namespace WelroMex.WebAPI.Actions.Integrations
{
    /// <summary>
    /// Where the browser comes back from an OAuth sign-in. The state (from
    /// GetAuthorisationParamsAction) names the session and integration; the code is exchanged at
    /// the token endpoint of the integration's authorisation parameters, and the token becomes the
    /// client authorisation of that session's integration. Answers with a page the sign-in window
    /// can show.
    /// </summary>
    public class OAuthCallbackAction : ActionBase
    {
        private readonly ILogger _logger = Log.ForContext<OAuthCallbackAction>();
        private readonly ISessionService _sessionService;
        /// <summary>
        /// Set by FindIntegration and read by ExchangeCode, which dereferences them, so the steps
        /// must stay in this order.
        /// </summary>
        private SessionIntegration _integration;
        private string _code;

        public OAuthCallbackAction(ISessionService sessionService) : base(sessionService)
        {
            _sessionService = sessionService;
            AddAction(FindIntegration);
            AddAction(ExchangeCode);
        }

        private Task<HttpResponseMessage> FindIntegration(CancellationToken ct)
        {
            // Repeated query keys keep their first value, so ?code=a&code=b gives "a"; grouping
            // first avoids ToDictionary's duplicate-key exception.
            var query = Request.GetQueryNameValuePairs().GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.First().Value);
            // A provider that refuses the sign-in sends an error parameter instead of a code; this
            // is checked first.
            if (query.TryGetValue("error", out var error))
            {
                return Task.FromResult(page(HttpStatusCode.BadRequest, "The sign-in was refused: " + error));
            }

            OAuthCallbackContext context = null;
            if (query.TryGetValue("state", out var state) && query.TryGetValue("code", out _code))
            {
                try
                {
                    // The state is Base64 of UTF-8 JSON; a malformed one is logged and leaves
                    // context null, which the check below answers with 400.
                    context = JsonConvert.DeserializeObject<OAuthCallbackContext>(Encoding.UTF8.GetString(Convert.FromBase64String(state)));
                }
                catch (Exception e) when (e is FormatException || e is JsonException)
                {
                    _logger.Warning(e, "OAuth callback with a state that is not ours");
                }
            }

            // The session is named by the state, as the browser coming back need not carry it.
            if (context?.SessionId == null
                || !_sessionService.TryGet(context.SessionId, out var session, false)
                || !session.TryGetIntegration(context.IntegrationId, out _integration)
                || _integration.AuthorisationParameters?.OAuth == null)
            {
                // Also reached when the session is gone or invalid, or the integration is unknown
                // to it or lacks OAuth parameters; passing false skips the user match.
                return Task.FromResult(page(HttpStatusCode.BadRequest, "This sign-in does not belong to a session waiting for it"));
            }

            return Continue();
        }

        private async Task<HttpResponseMessage> ExchangeCode(CancellationToken ct)
        {
            var parameters = _integration.AuthorisationParameters.OAuth;
            // Scope is split on spaces, so "read write" sends two scopes; an empty scope sends
            // none.
            var token = await new AuthorisationCodeFlow(new Uri(parameters.TokenEndpointUri)).GetTokenFromCodeAsync(new OAuthClient
            {
                ClientId = parameters.ClientId,
                ClientSecret = parameters.ClientSecret,
                RedirectUri = new Uri(parameters.RedirectUri),
                Scope = string.IsNullOrEmpty(parameters.Scope) ? null : parameters.Scope.Split(' ')
            }, _code).ConfigureAwait(false);

            // On a provider error the integration's existing client authorisation is left as it
            // was.
            if (token.ErrorCode != null)
            {
                _logger.Warning("OAuth token request for integration {integrationId} failed: {error} {description}", _integration.IntegrationId, token.ErrorCode, token.ErrorDescription);
                return page(HttpStatusCode.BadRequest, $"The sign-in failed: {token.ErrorCode} {token.ErrorDescription}");
            }

            _integration.ClientAuthorisation = new ClientAuthorisation
            {
                Type = ClientAuthorisationType.OAuth,
                AccessToken = token.AccessToken,
                TokenType = token.TokenType
            };
            _logger.Information("Signed in to integration {integrationId}", _integration.IntegrationId);
            return page(HttpStatusCode.OK, "Signed in. This window can be closed.");
        }

        /// <summary>
        /// The message is HTML-encoded, so provider text cannot add markup; the script closes the
        /// window only when another window opened it.
        /// </summary>
        private static HttpResponseMessage page(HttpStatusCode status, string message) => new HttpResponseMessage(status)
        {
            Content = new StringContent(
                "<!DOCTYPE html><html><body><p>" + WebUtility.HtmlEncode(message) + "</p><script>if (window.opener) { window.close(); }</script></body></html>",
                Encoding.UTF8, "text/html")
        };
    }
}
