/*
 * Builds the request principal for Web API from the credentials the request carries. A principal
 * that is already authenticated is only remapped through the authentication service. Otherwise, an
 * "EWA" Authorization header or the X-Ewa-Session header supplies a session token, which is
 * resolved through the session service. A "Key" Authorization header is tried, in this order, as
 * the configured service key, then as a stored account key, then as a capture-device token.
 * Failures set ErrorResult instead of throwing. A request with no credentials gets an anonymous
 * principal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Http.Results;
using Autofac.Integration.WebApi;
using PriraTor.WebApps.Capture;
using PriraTor.WebApps.Capture.Devices;
using WelroMex.Authentication;
using WelroMex.Authentication.ApplicationKeys;
using WelroMex.Authentication.Capture;
using WelroMex.Administration;
using IAuthenticationService = PriraTor.WebApps.Authentication.IAuthenticationService;
using Serilog;

namespace WelroMex.WebAPI.Filters.Auth
{
    public class APIAuthenticationFilter : IAutofacAuthenticationFilter
    {
        /// <summary>
        /// Resolves session tokens to stored sessions, which carry the principal.
        /// </summary>
        private readonly Session.ISessionService _sessionService;
        private readonly IApplicationKeyManagerService _keyManagerService;
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Supplies the service key, through its cached settings.
        /// </summary>
        private readonly SettingsManager _settingsManager;
        private readonly ICaptureDevicesAuthenticationService _captureDeviceAuthentication;
        private readonly ICaptureFacade _captureFacade;

        /// <summary>
        /// A logger scoped to this type; each log line below goes through it.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<APIAuthenticationFilter>();

        public APIAuthenticationFilter(Session.ISessionService sessionService, IApplicationKeyManagerService keyManagerService, IAuthenticationService authenticationService, SettingsManager settingsManager, ICaptureDevicesAuthenticationService captureDeviceAuthentication, ICaptureFacade captureFacade
            )
        {
            _sessionService = sessionService;
            _keyManagerService = keyManagerService;
            _authenticationService = authenticationService;
            _settingsManager = settingsManager;
            _captureDeviceAuthentication = captureDeviceAuthentication;
            _captureFacade = captureFacade;

        }

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {

            // The request headers are not examined at all when an identity was authenticated
            // before this filter ran.
            if (context.Principal.Identity.IsAuthenticated)
            {
                _logger.Debug("User {username} is already authenticated. Mapping using authentication service {service}", context.Principal.Identity.Name, _authenticationService.GetType());
                context.Principal = _authenticationService.MapAuthenticatedUser(context.Principal);
                return Task.CompletedTask;
            }
            
            var request = context.Request;

            var authHeader = request.Headers.Authorization;
            IEnumerable<string> values;
            
            string token = null;
            
            // The X-Ewa-Session value is read first, and a later EWA Authorization parameter
            // replaces it.
            if (request.Headers.TryGetValues("X-Ewa-Session", out values))
            {
                token = values.FirstOrDefault();
            }
            
            // Check if session was provided
            if (authHeader != null)
            {
                _logger.Debug("Session header found. Type: {authHeaderType}", authHeader.Scheme);

                // The string switch is case-sensitive and ordinal, so a scheme such as "ewa" in
                // lower case falls to the default branch.
                switch (authHeader.Scheme)
                {
                    case "EWA":
                        token = authHeader.Parameter;
                        break;
                    case "Key":
                        token = authHeader.Parameter;
                        _logger.Debug("Application key provided. Authorising from stored tokens");
                        // The Key scheme returns here, so any X-Ewa-Session header is ignored for
                        // application keys.
                        return authoriseWithApplicationToken(token, context);
                    default:
                        _logger.Warning("Failed to interpret authorisation header");
                        // Any other scheme, such as Basic, fails the request even when a valid
                        // X-Ewa-Session header is present.
                        context.ErrorResult = new TokenFailureResult("Failed to interpret Authorisation header.", request);
                        return Task.FromResult(0);

                }
            }

            // This falls back to the session header when the EWA scheme came without a parameter.
            // For example, "Authorization: EWA" with no parameter and "X-Ewa-Session: abc" leaves
            // token null after the switch, so the token becomes "abc".
            token = token ?? values?.FirstOrDefault();
            
            if (token != null)
            {
                if (!_sessionService.TryGet(token, out var session, true))
                {
                    _logger.Warning("Provided session token not found");
                    context.ErrorResult = new TokenFailureResult("Failed to authenticate key provided", request);
                    return Task.FromResult(0);
                }

                _logger.Debug("Key matches user {username}", session.Principal);
                context.Principal = session.Principal;
                // Stores the session in the request properties under "session" for later code.
                // Dictionary Add throws if that key is already present.
                context.Request.Properties.Add("session", session);

            } else
            {
                _logger.Debug("No authorisation source provided. Returning anonymous user");
                // A request without credentials is not an error here; it carries on as anonymous,
                // and authorization is left to later stages.
                context.Principal = AnonymousUser.Create();

            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// The checks run in a fixed order, and the first match wins. A value equal to the service
        /// key never reaches the account or device lookups. ErrorResult is set only when nothing
        /// matched and no earlier check set one.
        /// </summary>
        private async Task authoriseWithApplicationToken(string key, HttpAuthenticationContext context)
        {

            if (getServiceKey(key, context))
            {
                return;
            }

            if (getAccountKey(key, context))
            {
                return;
            }

            if (await getCaptureDeviceKey(key, context))
            {
                return;
            }
            
            _logger.Warning("Application token could not be found");

            // Keeps the 402 quota response that the device check may already have set, instead of
            // replacing it with a generic failure.
            if (context.ErrorResult == null)
            {
                context.ErrorResult = new TokenFailureResult("Failed to find key", context.Request);
            }
        }

        private bool getServiceKey(string key, HttpAuthenticationContext context)
        {
            // The cached settings are read on every call, so a change to the cached service key
            // takes effect on the next request.
            var serviceKey = _settingsManager.Cached.AuthenticationSettings.ServiceKey;
            
            // A null or empty service key turns this path off, so an empty Key parameter cannot
            // match an unset service key.
            if (!string.IsNullOrEmpty(serviceKey) && serviceKey == key)
            {
                _logger.Debug("Found service key. mapping service user");
                context.Principal = getServiceUser();
                return true;
            }

            return false;
        }

        private bool getAccountKey(string key, HttpAuthenticationContext context)
        {
            // A linear scan of all stored keys that matches on the exact id.
            var accountKey = _keyManagerService.GetKeys().FirstOrDefault(k => k.Id == key);

            if (accountKey != null)
            {
                // Builds a plain identity from the key owner's name with no roles. The
                // authentication service then maps it to the full user principal.
                context.Principal = _authenticationService.MapAuthenticatedUser(new GenericPrincipal(new GenericIdentity(accountKey.User, "http://ewa.prirator.com.au/security/authenticationTypes/api"), null));
                _logger.Debug("Application key matched, returning user {username}", accountKey.User);
                return true;
            }

            return false;
        }

        private async Task<bool> getCaptureDeviceKey(string key, HttpAuthenticationContext context)
        {
            IDevice captureDevice = null;

            // Only keys that parse as a GUID reach the device lookup; any other key returns false
            // without calling the device service.
            if (Guid.TryParse(key, out var deviceGuid))
            {
                captureDevice = await _captureDeviceAuthentication.ForToken(deviceGuid);
            }
            
            if (captureDevice == null)
            {
                return false;
            }

            // When the device has no quota left, the filter sets a 402 error result and returns
            // false. The caller then ends without a principal, and the 402 response stands.
            if (!await _captureFacade.CanCapture(captureDevice.Id))
            {
                _logger.Warning("Capture device has no available quota. Returning quota exceeded response");
                context.ErrorResult = new ResponseMessageResult(new HttpResponseMessage(HttpStatusCode.PaymentRequired) {ReasonPhrase = "Capture device throughput, or device limit exceeded. Contact your license provider"});
                return false;
            }
            
            // A device authenticates as the service user plus a claim holding its device id;
            // ImpersonationFilter checks for the type of that claim.
            var claimsPrincipal = getServiceUser();
            
            (claimsPrincipal.Identity as ClaimsIdentity)?.AddClaim(new Claim("http://ewa.prirator.com.au/security/claims/captureDevice", (string)captureDevice.Id));

            context.Principal = claimsPrincipal;
            _logger.Debug("Capture device key matched for device {deviceId} : {deviceSerial}", captureDevice.Id, captureDevice.Serial);
            
            return true;
        }

        /// <summary>
        /// Creates a new principal on each call, with a fixed name, an administrator role claim and
        /// a service-account claim whose value is empty. Only the presence of that claim's type
        /// matters to ImpersonationFilter.
        /// </summary>
        private System.Security.Claims.ClaimsPrincipal getServiceUser()
        {
            var identity = new ClaimsIdentity("http://ewa.prirator.com.au/security/authenticationTypes/api");
            identity.AddClaims(new[]
            {
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "Service User"),
                new Claim("http://ewa.prirator.com.au/security/claims/serviceAccount", string.Empty),
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "http://ewa.prirator.com.au/security/roles/administrator")
            });

            return new ClaimsPrincipal(identity);
        }
        
        /// <summary>
        /// Adds no challenge to the response; failed requests rely on the ErrorResult set above.
        /// </summary>
        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            return Task.FromResult(0);
        }
    }
}
