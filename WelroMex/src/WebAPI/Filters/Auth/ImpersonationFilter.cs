/*
 * Lets a service-account or capture-device principal act as another user, who is named in the
 * X-EWA-Impersonate header. The filter only inspects the principal already on the context, so it
 * has effect only once a principal that carries those claims is in place. The named user is passed
 * through the authentication service, and the principal is replaced only when that mapping returns
 * a user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Autofac.Integration.WebApi;
using PriraTor.WebApps.Authentication;

namespace WelroMex.WebAPI.Filters.Auth
{
    public class ImpersonationFilter : IAutofacAuthenticationFilter
    {
        private readonly IAuthenticationService _authService;
        /// <summary>
        /// Public so that clients and other code can refer to the same header name.
        /// </summary>
        public const string ImpersonationHeader = "X-EWA-Impersonate";
        
        public ImpersonationFilter(IAuthenticationService authService)
        {
            _authService = authService;
        }
        
        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
             // A caller without either claim passes through unchanged, even when it sends the
             // header.
             if (!canImpersonate(context.Principal))
             {
                 return Task.CompletedTask;
             }
             
             if (shouldImpersonate(context))
             {
                 impersonate(context);
             }
             
             return Task.CompletedTask;
        }

        private bool shouldImpersonate(HttpAuthenticationContext context)
        {
            // This only tests that the header is present; the value is read later, in impersonate.
            return tryGetImpersonationUser(context, out _);
        }

        private static bool tryGetImpersonationUser(HttpAuthenticationContext context, out IEnumerable<string> values)
        {
            return context.Request.Headers.TryGetValues(ImpersonationHeader, out values);
        }

        private bool canImpersonate(IPrincipal principal)
        {
            // A principal that is not a ClaimsPrincipal cannot impersonate, because claims cannot
            // be read from it.
            if (!(principal is ClaimsPrincipal claimsPrincipal))
            {
                return false;
            }

            // Only the claim type is tested. The service user's claim has an empty value, and that
            // still counts.
            if (claimsPrincipal.HasClaim(claim => claim.Type == "http://ewa.prirator.com.au/security/claims/serviceAccount"))
            {
                return true;
            }

            return claimsPrincipal.HasClaim(claim => claim.Type == "http://ewa.prirator.com.au/security/claims/captureDevice");
        }
        
        private void impersonate(HttpAuthenticationContext context)
        {
            if (!tryGetImpersonationUser(context, out var values))
            {
                // This guards direct calls; through AuthenticateAsync, the header has already been
                // found by the time this runs.
                throw new ArgumentException("No impersonation header set");
            }
            
            // Only the first header value is used. For example, "X-EWA-Impersonate: user1" yields
            // a name claim of "user1", and any further values are ignored.
            string user = values.FirstOrDefault() ?? throw new ArgumentException("Headers empty");
            
            var identity = new ClaimsIdentity("http://ewa.prirator.com.au/security/authenticationTypes/api");
            identity.AddClaim(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", user));
            
            // The mapped result becomes the new principal, so the roles and claims come from the
            // authentication service, not from the caller.
            ClaimsPrincipal impersonatedUser = _authService.MapAuthenticatedUser(new ClaimsPrincipal(identity));
            
            // When the mapping returns null, the original service or device principal stays on the
            // request.
            if (impersonatedUser == null)
            {
                return;
            }
            
            context.Principal = impersonatedUser;
        }

        /// <summary>
        /// Adds no challenge to the response.
        /// </summary>
        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
