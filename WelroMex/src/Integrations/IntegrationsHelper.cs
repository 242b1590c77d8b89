/*
 * Reaches per-user integration state: GetSession looks up the current session through the session
 * service, and the other methods walk from a session to one integration's data, returning null at
 * any missing step instead of throwing. GetPlaceholderInjector builds a filter context holding the
 * current user and the session's credential password.
 */
using System.Web;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Util.Filter;
using WelroMex.Session;

namespace WelroMex.Integrations
{
    public class IntegrationsHelper
    {
        private readonly ISessionService _sessionService;
        private readonly HttpSessionStateBase _session;

        public IntegrationsHelper(ISessionService sessionService, HttpSessionStateBase session)
        {
            _sessionService = sessionService;
            _session = session;
        }

        public ISession GetSession()
        {
            var id = Session.Session.Get();
            // A failed TryGet yields null, which the methods below accept as input.
            return _sessionService.TryGet(id, out var session, true) ? session : null;
        }

        public SessionIntegration GetSessionIntegration(ISession session, string integrationInstanceId)
        {
            return session != null && session.TryGetIntegration(integrationInstanceId, out var integration) ? integration : null;
        }

        public ClientAuthorisation GetClientAuthorisation(ISession session, string integrationInstanceId)
        {
            return GetSessionIntegration(session, integrationInstanceId)?.ClientAuthorisation;
        }

        public IFilterContext GetPlaceholderInjector(ISession session)
        {
            return new FilterContextBuilderFactory()
                .Default()
                .AddCurrentUser()
                .AddIntegrationCredentials(session?.Credentials?.Password ?? string.Empty)
                .Build();
        }
    }
}
