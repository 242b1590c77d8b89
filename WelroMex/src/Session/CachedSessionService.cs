using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Caching;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using WelroMex.Integrations;
using Serilog;

namespace WelroMex.Session
{
    /// <summary>
    /// Keeps the sessions of the application in memory, each for as long as it is used within the
    /// ASP.NET session timeout (sessionState in Web.config), so a session ends with the user's
    /// ASP.NET session at the latest; SessionValidatorExecutionFilter starts a new one for a user
    /// whose session has gone.
    /// </summary>
    public class CachedSessionService : ISessionService
    {
        private readonly ILogger _logger = Log.ForContext<CachedSessionService>();
        private readonly MemoryCache _sessions = new MemoryCache("ewa-sessions");
        private readonly TimeSpan _timeout;

        public CachedSessionService()
        {
            var sessionState = WebConfigurationManager.GetSection("system.web/sessionState") as SessionStateSection;
            _timeout = sessionState?.Timeout ?? TimeSpan.FromMinutes(20);
        }

        /// <summary>
        /// With enforceUser, a session is only handed to the user it was started for: when the
        /// current request has a signed-in user, the session's user must carry the same name. A
        /// request with no signed-in user (a token sent to the Web API) gets the session the token
        /// names.
        /// </summary>
        public bool TryGet(string token, out ISession session, bool enforceUser = true)
        {
            session = token == null ? null : _sessions.Get(token) as ISession;
            if (session == null || !session.Valid)
            {
                session = null;
                return false;
            }

            if (enforceUser)
            {
                var current = HttpContext.Current?.User ?? Thread.CurrentPrincipal;
                if (current?.Identity?.IsAuthenticated == true && current.Identity.Name != session.Principal?.Identity?.Name)
                {
                    _logger.Warning("Session {token} does not belong to user {username}", token, current.Identity.Name);
                    session = null;
                    return false;
                }
            }

            return true;
        }

        public ISession Initiate(IPrincipal user, string sessionIdOverride = null)
        {
            var session = new UserSession(sessionIdOverride ?? Guid.NewGuid().ToString("N"), user);

            _sessions.Set(session.Token, session, new CacheItemPolicy { SlidingExpiration = _timeout });
            _logger.Debug("Session {token} started for user {username}", session.Token, user?.Identity?.Name);

            return session;
        }

        public bool Invalidate(string token)
        {
            if (token == null || !(_sessions.Remove(token) is ISession session))
            {
                return false;
            }

            session.Invalidate();
            _logger.Debug("Session {token} invalidated", token);
            return true;
        }

        private class UserSession : ISession
        {
            private readonly ConcurrentDictionary<Guid, SessionIntegration> _integrations = new ConcurrentDictionary<Guid, SessionIntegration>();
            private volatile bool _valid = true;

            public UserSession(string token, IPrincipal principal)
            {
                Token = token;
                Principal = principal;
                Created = DateTime.UtcNow;
            }

            public bool Valid => _valid;
            public string Token { get; }
            public DateTime Created { get; }
            public IPrincipal Principal { get; }
            public SessionCredentials Credentials { get; set; }
            public IDictionary<Guid, SessionIntegration> Integrations => _integrations;
            public string Host { get; set; }

            public void Invalidate()
            {
                _valid = false;
            }

            public bool TryGetIntegration(string integrationId, out SessionIntegration integration)
            {
                integration = null;
                return Guid.TryParse(integrationId, out var id) && _integrations.TryGetValue(id, out integration);
            }

            public SessionIntegration GetOrCreateIntegration(string integrationId)
            {
                return _integrations.GetOrAdd(Guid.Parse(integrationId), _ => new SessionIntegration(integrationId));
            }
        }
    }
}
