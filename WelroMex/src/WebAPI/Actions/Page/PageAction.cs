/*
 * Base for actions scoped to a single page. Its constructor queues two steps before any a subclass
 * constructor can add. The first loads the page by ID into Page, and the second checks that the
 * caller may see it. A missing page yields a 404 with a resource-not-found model, and a failed
 * access check yields a 403. The authorisation step reads Page, so it depends on the load step
 * running first.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using WelroMex.Pages;
using WelroMex.Session;
using WelroMex.WebAPI.Core;
using WelroMex.WebAPI.Models;

namespace WelroMex.WebAPI.Actions.Page
{
    public abstract class PageAction : ActionBase
    {
        private readonly IPageService _pageService;
        private readonly IAuthenticationService _identityService;
        private readonly IPermissionsService _authz;

        protected PageAction(string pageId, IPageService pageService, IAuthenticationService identityService, 
            ISessionService sessionService, IPermissionsService authz) : base(sessionService)
        {
            _pageService = pageService;
            _identityService = identityService;
            _authz = authz;
            AddAction(ct => GetPage(pageId, ct));
            AddAction(PageAuthorised);
        }

        private Task<HttpResponseMessage> PageAuthorised(CancellationToken cancellationToken)
        {
            // RIA pages pass at once when the View indexing permission is granted; any other page,
            // and any RIA page without that permission, falls through to the page's own access
            // rule.
            if (Page is RIAPage
                && _authz.Authorize(User, IndexingResource.ForPage(Page.Id), IndexingOperations.Page.View))
            {
                return Continue();
            }

            var context = Request.GetRequestContext();
            // Maps the request principal to the application's user before the page checks it.
            var principal = _identityService.MapAuthenticatedUser(context.Principal);
            if (!Page.UserCanAccess(principal))
            {
                return Forbidden("Forbidden");
            }

            return Continue();
        }

        private Task<HttpResponseMessage> GetPage(string pageId, CancellationToken ct)
        {
            if (!_pageService.TryGetPage(pageId, out var page))
            {
                var error = new ResourceNotFoundResponseModel(ResourceNames.Page, "Page with provided ID does not exist", pageId);
                return Task.FromResult(NotFound(error));
            }

            Page = page;
            return Continue();
        }

        public IAppPage Page { get; set; }
    }
}
