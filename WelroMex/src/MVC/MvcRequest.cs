/*
 * Base MediatR request carrying the caller's principal; its protected constructor allows creation
 * only through subclasses.
 */
using System.Security.Principal;
using MediatR;

namespace WelroMex.MVC {
    public class MvcRequest<TResponse> : IRequest<TResponse> {
        protected MvcRequest(IPrincipal user) {
            User = user;
        }

        public IPrincipal User { get; }
    }

}
