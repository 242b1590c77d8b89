/*
 * Adds a step that requires the loaded page to implement IFieldedPage and stores it in
 * FieldedPage, where derived classes' field lookups read it.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Integrations.EIS;
using WelroMex.Pages;
using WelroMex.Session;
using WelroMex.WebAPI.Models;

namespace WelroMex.WebAPI.Actions.Page
{
    public abstract class FieldedPageAction : PageAction
    {
        protected FieldedPageAction(
            string pageId,
            IPageService pageService,
            IAuthenticationService identityService,
            ISessionService sessionService,
            IPermissionsService authz
        ) : base(pageId, pageService, identityService, sessionService, authz)
        {
            AddAction(CastPageToFielded);
        }

        private async Task<HttpResponseMessage> CastPageToFielded(CancellationToken ct)
        {
            // A page that exists but has no fields is reported as 404 not found, with the page's
            // URL name as the id.
            if (!(Page is IFieldedPage fieldedPage))
            {
                var model = new ResourceNotFoundResponseModel(ResourceNames.Page, "Fielded page with provided ID does not exist", Page.UrlName, null);
                return NotFound(model);
            }
            FieldedPage = fieldedPage;
            return null;
        }

        /// <summary>
        /// Null until CastPageToFielded succeeds.
        /// </summary>
        public IFieldedPage FieldedPage { get; set; }
    }
}
