/*
 * Groups the request, the page services, the permission helper, the authentication service and the
 * encoding helper into one object, so they can be handed on as a single value. Each is exposed
 * through a get-only property that is set once in the constructor.
 */
using System.Web;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Util.Encoding;
using WelroMex.Pages;
using WelroMex.Types;

namespace WelroMex.Injection.Aggregated
{
    public class AppPageControllerBaseInjectedMembers
    {
        public AppPageControllerBaseInjectedMembers(HttpRequestBase request,
                                                    IPageService pageRepository,
                                                    PermissionHelper permissionHelper,
                                                    IAuthenticationService authenticationService,
                                                    EncodingHelper encodingHelper, IPageService pageService)
        {
            Request = request;
            // PageRepository and PageService share a type but come from two separate constructor
            // parameters, and nothing here requires them to be the same instance.
            PageRepository = pageRepository;
            PermissionHelper = permissionHelper;
            AuthenticationService = authenticationService;
            EncodingHelper = encodingHelper;
            PageService = pageService;
        }

        public IAuthenticationService AuthenticationService { get; }
        public PermissionHelper PermissionHelper { get; }
        public IPageService PageRepository { get; }
        public IPageService PageService { get; }
        public HttpRequestBase Request { get; }
        public EncodingHelper EncodingHelper { get; }
    }
}
