using System.Web.Http.WebHost;
using System.Web.Routing;
using System.Web.SessionState;

namespace WelroMex.WebAPI
{
    /// <summary>
    /// Web API's request handler with the request's session state, where the sign-in keeps the
    /// session token that the actions read (Session.Get). ASP.NET gives session state only to a
    /// handler that asks for it, and Mono does not honour HttpContext.SetSessionStateBehavior, so
    /// the application puts this handler in place of Web API's own once the route has chosen it.
    /// </summary>
    public class SessionStateControllerHandler : HttpControllerHandler, IRequiresSessionState
    {
        public SessionStateControllerHandler(RouteData routeData) : base(routeData)
        {
        }
    }
}
