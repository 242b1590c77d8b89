using System;
using System.Collections.Generic;
using System.Web;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Util.Encoding;
using WelroMex.Injection.Aggregated;
using WelroMex.MVC;
using WelroMex.Pages;
using WelroMex.Types;
using Serilog;

namespace WelroMex.Controllers
{
    public abstract class AppPageController<T> : EwaMvcController where T : class, IAppPage
    {
        /// <summary>
        /// This is the route value key that holds the page identifier.
        /// </summary>
        public const string PageIdKey = "urlname";
        private readonly AppPageControllerBaseInjectedMembers _injected;

        protected IAuthenticationService AuthenticationService => _injected.AuthenticationService;
        protected PermissionHelper PermissionHelper => _injected.PermissionHelper;
        protected EncodingHelper EncodingHelper => _injected.EncodingHelper;
        protected IPageService PageService => _injected.PageService;
        public HttpRequestBase Request => _injected.Request;

        protected AppPageController(AppPageControllerBaseInjectedMembers injected, ILogger logger) : base(logger)
        {
            _injected = injected;
        }

        protected virtual bool UserCanAccess(AppPage pageBase)
        {
            return pageBase.UserCanAccess(User);
        }

        /// <summary>
        /// This method finds the current page based on the Route parameter
        /// in the Url, and the registered pages.
        /// </summary>
        /// <param name="pageKeyOverride">Optionally, explicitly provide the page ID/Guid rather than obtaining it from the request route.</param>
        /// <exception cref="KeyNotFoundException">Throws with an invalid page identifier</exception>
        protected virtual T GetCurrentPage(string pageKeyOverride = null)
        {
            if (!TryGetCurrentPage(out var page, pageKeyOverride))
                throw new KeyNotFoundException("Could not find page matching that identifier.");

            return page;
        }

        /// <summary>
        /// Returns true only when a page is found and it is of type T.
        /// </summary>
        protected virtual bool TryGetCurrentPage(out T page, string pageKeyOverride = null)
        {
            page = null;
            string pageIdentifier;

            // An override, when it is set, takes precedence over the route value.
            if (string.IsNullOrEmpty(pageKeyOverride))
            {
                if (!Request.RequestContext.RouteData.Values.TryGetValue(PageIdKey, out var value)) return false;
                // A route value that is not a string becomes null, and the lookup then reports not
                // found.
                pageIdentifier = value as string;
            }
            else
            {
                pageIdentifier = pageKeyOverride;
            }

            IAppPage p = null;
            var found = !string.IsNullOrEmpty(pageIdentifier) && PageService.TryGetPage(pageIdentifier, out p);
            if (found) page = p as T; //if p is not of type T, page will be null and function will return false.
            return found && page != null;
        }
    }
}
