/*
 * Finds a session by token, starts one for a principal with an optional id override, and
 * invalidates one by token. enforceUser defaults to true.
 */
using System.Security.Principal;

namespace WelroMex.Session
{
    public interface ISessionService
    {
        bool TryGet(string token, out ISession session, bool enforceUser = true);
        ISession Initiate(IPrincipal user, string sessionIdOverride = null);
        bool Invalidate(string token);
    }
}
