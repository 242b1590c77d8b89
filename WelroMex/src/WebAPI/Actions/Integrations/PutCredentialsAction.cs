/*
 * Stores a username and password against an integration instance in the caller's session, using
 * two steps queued in order by the constructor. The first step looks up or creates the session's
 * entry for the instance ID and holds it in _sessionIntegration. The second step writes the
 * credentials onto that entry, so it depends on the first step running before it. Every failure,
 * including a missing session, a null model or an exception, becomes a 500 error response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Integrations;
using WelroMex.Session;
using WelroMex.WebAPI.Controllers;
using WelroMex.WebAPI.Core;

namespace WelroMex.WebAPI.Actions.Integrations
{
    public class PutCredentialsAction : ActionBase
    {
        private readonly ISessionService _sessionService;
        /// <summary>
        /// Set by GetIntegrationSession and read by StoreCredentials; null until the first step
        /// succeeds.
        /// </summary>
        private SessionIntegration _sessionIntegration;

        public PutCredentialsAction(string integrationInstanceId, IntegrationCredentialsModel credentials, ISessionService sessionService) : base(sessionService)
        {
            _sessionService = sessionService;
            AddAction(ct => GetIntegrationSession(integrationInstanceId, ct));
            AddAction(ct => StoreCredentials(credentials, ct));
        }

        private Task<HttpResponseMessage> GetIntegrationSession(string integrationInstanceId, CancellationToken ct)
        {
            try
            {
                var session = GetSession();
                if (session == null)
                {
                    return Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        "Session Id must be provided with request"));
                }
                _sessionIntegration = session.GetOrCreateIntegration(integrationInstanceId);
            }
            catch (Exception ex)
            {
                return Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex));
            }
            // Produces no response of its own, so the stored _sessionIntegration is what this step
            // hands on.
            return Task.FromResult(default(HttpResponseMessage));
        }

        private Task<HttpResponseMessage> StoreCredentials(IntegrationCredentialsModel credentials, CancellationToken ct)
        {
            try
            {
                if (credentials == null)
                {
                    return Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.InternalServerError,
                        "Model is invalid"));
                }
                // Replaces any credentials already stored for this integration instead of merging
                // with them.
                _sessionIntegration.Credentials = new SessionIntegrationCredentials(credentials.Username,
                    credentials.Password);
                return Task.FromResult(Ok(null));
            }
            catch (Exception ex)
            {
                return Task.FromResult(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex));
            }
        }

        /// <summary>
        /// Takes only the per-request arguments; the session service is not part of this signature.
        /// </summary>
        public delegate PutCredentialsAction Factory(string integrationInstanceId, IntegrationCredentialsModel credentials);
    }
}
