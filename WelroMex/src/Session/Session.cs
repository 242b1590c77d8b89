using System.Web;

namespace WelroMex.Session
{
    /// <summary>
    /// The token of the current request's session: kept in the ASP.NET session state under
    /// "ewa-session-id" (where MvcApplication.Session_End reads it to invalidate the session; Web
    /// API requests get the session state through SessionStateControllerHandler), and otherwise
    /// read from the request's "x-ewa-session" header.
    /// </summary>
    public static class Session
    {
        private const string SessionKey = "ewa-session-id";
        private const string SessionHeader = "x-ewa-session";

        /// <summary>
        /// The current session token; null outside a request or when none was set or sent.
        /// </summary>
        public static string Get()
        {
            var context = HttpContext.Current;
            if (context == null)
            {
                return null;
            }

            return context.Session?[SessionKey] as string ?? context.Request.Headers[SessionHeader];
        }

        public static void Set(ISession session)
        {
            var state = HttpContext.Current?.Session;
            if (state != null)
            {
                state[SessionKey] = session.Token;
            }
        }

        public static void Clear()
        {
            HttpContext.Current?.Session?.Remove(SessionKey);
        }
    }
}
