/*
 * The base class for actions on WSA pages. It queues one step that narrows the page loaded by
 * PageAction to a WSAPage, and answers 404 when the page is of any other kind. The base
 * constructor runs first, so this step is queued ahead of every step a derived action adds. Those
 * later steps can therefore read Page as a WSAPage.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Authentication;
using WelroMex.Injection;
using WelroMex.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Authorization;
using WelroMex.Session;
using WelroMex.WebAPI.Actions.Page;

namespace WelroMex.WebAPI.Controllers.pages
{
    public class WSAPageAction : PageAction
    {
        /// <summary>
        /// Hides the base Page with the narrower type. It stays null until OverwriteWithWSA has
        /// run.
        /// </summary>
        protected WSAPage Page { get; private set; }
        
        public WSAPageAction(string pageId, IPageService pageService,
            IAuthenticationService identityService, ISessionService sessionService, IPermissionsService authz) : 
            base(pageId, pageService, identityService, sessionService, authz)
        {
            AddAction(OverwriteWithWSA);
        }
        
        private async Task<HttpResponseMessage> OverwriteWithWSA(CancellationToken ct)
        {
            // The as operator yields null when base.Page is null or not a WSAPage. A null page
            // gives 404, and otherwise the null result lets the next step run.
            Page = base.Page as WSAPage;
            return (Page is null) ? NotFound() : null;
        }
    }
}
