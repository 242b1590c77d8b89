/*
 * Maps the request's user through the authentication service before each MVC action, starts and
 * stores a new session when an authenticated user has none yet, and then puts the mapped principal
 * on the current thread. The challenge step is empty, so this filter never turns an anonymous
 * request away.
 */
using System.Threading;
using System.Web.Mvc;
using System.Web.Mvc.Filters;
using PriraTor.WebApps.Authentication;
using WelroMex.Session;

namespace WelroMex
{
    public class AuthenticationFilter : ActionFilterAttribute, IAuthenticationFilter
    {

        private readonly IAuthenticationService _authenticationService;
        private readonly ISessionService _sessionService;

        public AuthenticationFilter(IAuthenticationService authenticationService, ISessionService sessionService)
        {
            _authenticationService = authenticationService;
            _sessionService = sessionService;
        }

        public void OnAuthentication(AuthenticationContext filterContext)
        {
            var httpContext = filterContext.HttpContext;

            // The mapped principal replaces the original, so the session check below and the
            // thread principal both see the mapped identity, not the raw one.
            httpContext.User = _authenticationService.MapAuthenticatedUser(httpContext.User);

            // If we don't have a session, and the user authenticated (i.e. we're not mapping anonymous users)
            // then ensure we have an PriraTor WebApps session in place.
            if (Session.Session.Get() == null && httpContext.User.Identity.IsAuthenticated)
            {
                var session = _sessionService.Initiate(httpContext.User);

                session.Host = httpContext.Request.UserHostAddress;
                Session.Session.Set(session);
            }

            Thread.CurrentPrincipal = httpContext.User;
        }

        public void OnAuthenticationChallenge(AuthenticationChallengeContext filterContext)
        {
        }
    }
}
