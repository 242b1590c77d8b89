/*
 * Handles sign-in, sign-out and the account screens, including the user's application keys. A
 * successful Login validates the credentials, makes the returned principal the request's user,
 * writes the forms cookie keyed by the user id, starts and stores a session carrying the client
 * address and credentials, creates the user's queues, and redirects through RedirectToLocal.
 * LogOff undoes the cookie and session state in the opposite direction. The key actions send a
 * command through the mediator and then return to Applications, which queries the keys again.
 */
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Web.Security;
using PriraTor.WebApps.Authentication;
using WelroMex.Authentication.Providers;
using WelroMex.MVC.Commands.Account;
using WelroMex.MVC.Models.Account;
using WelroMex.Models.Account;
using WelroMex.Session;
using WelroMex.WebAPI.Indexing.Commands;
using MediatR;
using Microsoft.AspNet.Identity;
using Serilog;

namespace WelroMex.Controllers
{
    [Authorize]
    public class AccountController : Controller
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly ISessionService _sessionService;
        private readonly IMediator _mediator;
        private readonly LegacyQueueCreationFacade _legacyQueueCreationFacade;
        private readonly ILogger _logger = Log.ForContext<AccountController > ();

        public AccountController( IAuthenticationService authenticationService, ISessionService sessionService, IMediator mediator, LegacyQueueCreationFacade legacyQueueCreationFacade )
        {
            _authenticationService = authenticationService;
            _sessionService = sessionService;
            _mediator = mediator;
            _legacyQueueCreationFacade = legacyQueueCreationFacade;
        }

        [HttpGet]
        [AllowAnonymous]
        public ActionResult Login( string returnUrl )
        {
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        [HttpPost]
        [AllowAnonymous]
        public ActionResult Login( LoginViewModel model, string returnUrl )
        {
            ViewBag.ReturnUrl = returnUrl;

            try
            {
                _logger.Debug( "Attempting to login user: " + model.Username );

                if ( _authenticationService.TryValidateUser( model.Username, model.Password, out ClaimsPrincipal principal ) )
                {
                    // Controller.User reads HttpContext.User, so the checks and GetUserId below
                    // see the validated principal within this request.
                    HttpContext.User = principal;
                    
                    // A validated principal whose identity is not authenticated drops through to
                    // the same failure message as wrong credentials.
                    if ( User.Identity.IsAuthenticated )
                    {
                        _logger.Information( "User " + model.Username + " logged in successfully." );

                        // The cookie holds the user id claim, not the typed username; RememberMe
                        // decides whether the cookie outlives the browser session.
                        FormsAuthentication.SetAuthCookie( User.Identity.GetUserId(), model.RememberMe );

                        var session = _sessionService.Initiate( User, null );
                        session.Host = ControllerContext.HttpContext.Request.UserHostAddress;
                        
                        WelroMex.Session.Session.Set( session );

                        session.Credentials = new SessionCredentials
                        {
                            Username = model.Username,
                            Password = model.Password
                        };

                        // Queue creation runs only after the session is stored, and an exception
                        // thrown here propagates rather than showing the login form.
                        _legacyQueueCreationFacade.CreateQueuesForUser( User );

                        return RedirectToLocal( returnUrl );
                    }
                }
                
                _logger.Information( "User " + model.Username + " failed to login." );


                // The empty key makes this a model-level error, shown in the validation summary
                // rather than against a field.
                ModelState.AddModelError( "", "Incorrect username and password. Please try again." );


                return View( model );
            }
            catch ( AuthenticationServiceException ex )
            {
                // A service failure shows the service's own message on the login form instead of
                // the credential error.
                model.ServiceErrorMessage = ex.Message;
                return View( model );
            }
       }

        public ActionResult LogOff( string returnUrl )
        {
            // The forms cookie is removed first; the stored session is invalidated only when one
            // exists, and ASP.NET session state is abandoned either way.
            FormsAuthentication.SignOut();

            var sessionId = WelroMex.Session.Session.Get();
            if ( sessionId != null )
            {
                _sessionService.Invalidate( sessionId );
                WelroMex.Session.Session.Clear();
            }

            Session.Abandon();

            return RedirectToLocal( returnUrl );
        }

        public ActionResult Info()
        {
            return View();
        }

        public async Task<ActionResult> Applications()
        {
            var userApplicationsQuery = new UserApplicationsQuery();
            var applicationModels = await _mediator.Send( userApplicationsQuery );

            return View( applicationModels );
        }

        public ActionResult Templates()
        {
            return View();
        }

        #region Helpers
        private ActionResult RedirectToLocal( string returnUrl )
        {
           // IsLocalUrl is false for null, empty or absolute URLs to another host, so all of those
           // land on Home/Index; "/Account/Info" is followed.
           if ( Url.IsLocalUrl( returnUrl ) )
            {
                return Redirect( returnUrl );
            }
            return RedirectToAction( "Index", "Home" );
        }
        #endregion

        public async Task<ActionResult> CreateToken()
        {
            var applicationKeyCommand = new CreateApplicationKeyCommand();

            // The redirect runs after the command completes, so Applications lists the new key.
            await _mediator.Send( applicationKeyCommand );

            return RedirectToAction( "Applications" );
        }

        public async Task<ActionResult> DeleteToken( string key )
        {
            var deleteApplicationKeyCommand = new DeleteApplicationKeyCommand( key );

            await _mediator.Send( deleteApplicationKeyCommand );

            return RedirectToAction( "Applications" );
        }
    }
}
