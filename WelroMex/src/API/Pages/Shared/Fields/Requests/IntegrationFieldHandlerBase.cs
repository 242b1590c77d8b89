/*
 * Shared base for field handlers that need the caller's session. GetSession reads the current
 * session token and resolves it through the session service. getClientAuthorization builds on that
 * to return the client authorisation stored for one integration in that session.
 */
using PriraTor.IntegrationServices.Client;
using WelroMex.Integrations;
using WelroMex.Pages;
using WelroMex.Session;
using System.Collections.Generic;

namespace WelroMex.API.Pages.Shared.Fields.Requests
{
    /// <summary>
    /// Provides helpers to reduce re-work 
    /// </summary>
    public abstract class IntegrationFieldHandlerBase
    {
        protected readonly ISessionService _sessionService;

        protected IntegrationFieldHandlerBase(IPageService pageService, ISessionService sessionService)
        {
            this._sessionService = sessionService;
        }

        /// <summary>
        /// Returns a new empty dictionary on each call.
        /// </summary>
        protected IDictionary<string, string> getOverrides()
        {
            return new Dictionary<string, string>();
        }

        protected ClientAuthorisation getClientAuthorization(string integrationId)
        {
            var session = GetSession();

            // Null when there is no session or the session holds no entry for this integration id.
            if (session != null && session.TryGetIntegration(integrationId, out SessionIntegration integration))
            {
                return integration.ClientAuthorisation;
            }

            return null;
        }

        protected ISession GetSession()
        {
            var token = Session.Session.Get();

            if (token == null)
            {
                return null;
            }

            // A token the service cannot resolve also gives null, so callers need only one null
            // check.
            if (!_sessionService.TryGet(token, out var session, true))
            {
                return null;
            }

            return session;
        }
    }
}
