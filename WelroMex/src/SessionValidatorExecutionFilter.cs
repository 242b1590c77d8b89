/*
 * Before each action, checks the session id held by an authenticated user against the session
 * service, with the user enforced. If the lookup fails or the session is no longer valid, a new
 * session is initiated, stamped with the client address and stored. Anonymous requests and
 * requests without a session id are left untouched.
 */
using WelroMex.Session;
using System.Web;
using System.Web.Mvc;

namespace WelroMex
{
    public class SessionValidatorExecutionFilter : ActionFilterAttribute
    {
        private readonly ISessionService _sessionService;
        public SessionValidatorExecutionFilter(ISessionService sessionService)
        {
            _sessionService = sessionService;
        }
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (!filterContext.HttpContext.User.Identity.IsAuthenticated)
            {
                return;
            }

            var sessionId = Session.Session.Get();
            if (sessionId == null)
            {
                return;
            }

            var session = default(ISession);
            if (_sessionService.TryGet(sessionId, out session, enforceUser: true) && session.Valid)
            {
                return;
            }

            var newSession = _sessionService.Initiate(filterContext.HttpContext.User);

            newSession.Host = filterContext.HttpContext.Request.UserHostAddress;

            Session.Session.Set(newSession);
        }
    }
}
