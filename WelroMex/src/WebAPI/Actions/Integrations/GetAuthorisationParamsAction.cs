/*
 * Builds the interactive authorisation details that a client needs to connect its session to an
 * integration instance. The constructor queues steps in an order that later steps depend on: find
 * or create the session's integration entry, clear any earlier authorisation on it, load the
 * instance, build a filter context, fetch the parameters and shape the response. The steps pass
 * data to each other only through the private fields. OAuth parameters become an authorisation URL
 * whose state value carries the session token and integration id. Any other parameter type is
 * reported as needing no authorisation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Integrations.EIS;
using PriraTor.WebApps.Util.Filter;
using WelroMex.Integrations;
using WelroMex.Session;
using WelroMex.WebAPI.Core;
using WelroMex.WebAPI.Models.Integrations;
using Newtonsoft.Json;

namespace WelroMex.WebAPI.Actions.Integrations
{
	public class GetAuthorisationParamsAction : ActionBase
	{
		private readonly IIntegrationService _integrationService;
		private SessionIntegration _integrationSession;
		private IIntegrationInstance _integration;
		private IFilterContext _filter;
		private InteractiveAuthorisationParameters _authorisationParams;

		public delegate GetAuthorisationParamsAction Factory(string integrationInstanceId);

		public GetAuthorisationParamsAction(string integrationInstanceId, ISessionService sessionService, IIntegrationService integrationService) : base(sessionService)
		{
			_integrationService = integrationService;

			AddAction(ct => GetOrCreateIntegrationSession(integrationInstanceId, ct));
			// Runs before the fetch, so a failure later on leaves the session with no
			// authorisation rather than stale values.
			AddAction(ClearAuthorisation);
			AddAction(ct => GetIntegrationInstance(integrationInstanceId, ct));
			AddAction(InitialiseInjector);
			AddAction(GetAuthorisationParameters);
			AddAction(MarshalResponse);
		}

		/// <summary>
		/// Returns a 500 when there is no session; otherwise it stores the session's integration
		/// entry for this instance id, which the later steps read.
		/// </summary>
		private async Task<HttpResponseMessage> GetOrCreateIntegrationSession(string integrationInstanceId, CancellationToken ct)
		{
			var session = GetSession();
			if (session == null)
			{
				return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Session Id must be provided with request");
			}

			_integrationSession = session.GetOrCreateIntegration(integrationInstanceId);

			return await Continue();
		}

		private Task<HttpResponseMessage> ClearAuthorisation(CancellationToken ct)
		{
			_integrationSession.AuthorisationParameters = null;
			_integrationSession.ClientAuthorisation = null;
			return Continue();
		}

		private async Task<HttpResponseMessage> GetIntegrationInstance(string integrationInstanceId, CancellationToken ct)
		{
			try
			{
				var integration = await _integrationService.GetInstance(integrationInstanceId, ct).ConfigureAwait(false);
				if (integration == null)
				{
					return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Integration not configured");
				}

				_integration = integration;

				return null;
			}
			catch (Exception e)
			{
				return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e);
			}
		}

		protected Task<HttpResponseMessage> InitialiseInjector(CancellationToken ct)
		{
			_filter = new FilterContextBuilderFactory().Default()
				.AddCurrentUser()
				.AddIntegrationCredentials(GetSession()?.Credentials?.Password ?? "")
				.Build();
			return Continue();
		}

		private async Task<HttpResponseMessage> GetAuthorisationParameters(CancellationToken ct)
		{
			try
			{
				_authorisationParams = await _integrationService
					.GetInteractiveAuthorisationParameters(_integration, _filter, ct: ct)
					.ConfigureAwait(false);

				// Replaces the parameters that ClearAuthorisation set to null.
				_integrationSession.AuthorisationParameters = _authorisationParams;

				return await Continue();
			}
			catch (Exception e)
			{
				return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e);
			}

		}

		private async Task<HttpResponseMessage> MarshalResponse(CancellationToken ct)
		{
			// Any type other than OAuth skips this block and falls through to the None response.
			if (_authorisationParams.Type == InteractiveAuthorisationParametersType.OAuth)
			{
				var callbackContext = new OAuthCallbackContext()
				{
					SessionId = GetSession().Token,
					IntegrationId = _integration.Id,
				};

				var stateRaw = JsonConvert.SerializeObject(callbackContext);
				// The JSON context is turned into UTF-8 bytes and then base64 text, so it travels
				// as one opaque query value.
				var state = Convert.ToBase64String(Encoding.UTF8.GetBytes(stateRaw));

				var query = new Dictionary<string, string>
				{
					{"client_id", _authorisationParams.OAuth.ClientId},
					{"redirect_uri", _authorisationParams.OAuth.RedirectUri},
					{"response_type", OAuthResponseTypeFromGrantType(_authorisationParams.OAuth.GrantType.Value)},
					{"scope", _authorisationParams.OAuth.Scope},
					{"state", state},
				};

				var uriBuilder = new UriBuilder(_authorisationParams.OAuth.AuthorizationEndpointUri);
				// Each value is escaped with EscapeDataString, which also covers the '+', '/' and
				// '=' that base64 can produce. A null value becomes empty, so a null scope gives
				// "scope="; keys are not escaped.
				var queryParams = query.Select(kvp => kvp.Key + "=" + Uri.EscapeDataString(kvp.Value ?? ""));
				// This assignment replaces any query string already on the endpoint URI.
				uriBuilder.Query = string.Join("&", queryParams);
				
				var oauthResponse = new GetAuthorisationParamsResponseModel();
				oauthResponse.Type = ClientAuthorisationType.OAuth;
				oauthResponse.AuthorisationUrl = uriBuilder.ToString();
				oauthResponse.RedirectUrl = _authorisationParams.OAuth.RedirectUri;

				return Ok(oauthResponse);
			}

			var noAuthorisationResponse = new GetAuthorisationParamsResponseModel();
			noAuthorisationResponse.Type = ClientAuthorisationType.None;
			return Ok(noAuthorisationResponse);
		}

		/// <summary>
		/// Maps an authorization code grant to the OAuth 2 response type "code" and an implicit
		/// grant to "token"; any other value throws ArgumentException.
		/// </summary>
		private static string OAuthResponseTypeFromGrantType(OAuth2AuthorisationParametersGrantType grantType)
		{
			switch (grantType)
			{
				case OAuth2AuthorisationParametersGrantType.AuthorizationCode:
					return "code";
				case OAuth2AuthorisationParametersGrantType.Implicit:
					return "token";
				default:
					throw new ArgumentException($"OAuth Grant Type {grantType} is not valid", nameof(grantType));
			}
		}
	}
}
