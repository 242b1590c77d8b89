/*
 * Declares session lookup by token, session creation for a principal with an optional id override,
 * and invalidation by token.
 */
using System.Security.Principal;
using WelroMex.WebAPI.Controllers;


namespace WelroMex.Interfaces.Services
{
    public interface ISessionService
    {
        bool TryGet(string token, out ISession session);
        ISession Initiate(IPrincipal user, string sessionIdOverride = null);
        bool Invalidate(string token);
    }
}
