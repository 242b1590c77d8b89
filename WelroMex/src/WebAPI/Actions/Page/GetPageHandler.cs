/*
 * Handles GetPage by finding a page by URL name, checking that the user may see it, and mapping it
 * to a PageDetail. A missing page throws HttpException 404, and a refused user throws
 * InvalidOperationException, so failures reach callers as exceptions. Only web scanner pages
 * produce a detail; any other page that passes the checks gives a null result.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using WelroMex.API.Pages.Models;
using WelroMex.Pages;
using WelroMex.WebAPI.Models.Page.Response;
using MediatR;
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace WelroMex.WebAPI.Actions.Page
{
    public class GetPageHandler : IRequestHandler<GetPage, WelroMex.API.Pages.Models.PageDetail>
    {
        private readonly IPageService _pageService;
        private readonly IPermissionsService _authz;

        public GetPageHandler(IPageService pageService, IPermissionsService authz)
        {
            _pageService = pageService;
            _authz = authz;
        }

        public Task<PageDetail> Handle(GetPage request, CancellationToken ct)
        {
            // Matches on URL name; when none matches, page is null and the request answers not found.
            var page = _pageService.GetPages().FirstOrDefault(p => p.UrlName == request.Id);

            if (page is null)
            {
                throw new HttpException(404, "Page not found");
            }

            guardPage(page, request.User);

            return Task.FromResult(getPageModel(page));
        }

        private void guardPage(IAppPage page, IPrincipal user)
        {
            // RIAPage access is decided by the permissions service, using the page's indexing
            // resource and the view operation; every other page type decides through its own
            // UserCanAccess.
            var isAuthorized = page is RIAPage
                ? _authz.Authorize(user, IndexingResource.ForPage(page.UrlName), "http://webapps.prirator.com/authorization/operations/indexing/page#view")
                : page.UserCanAccess(user);

            if (isAuthorized == false)
            {
                throw new InvalidOperationException("Unauthorized access");
            }
        }

        private static PageDetail getPageModel(IAppPage page)
        {
            switch (page.PageType)
            {
                case PageType.WebScannerPage:
                    // A page that reports WebScannerPage but is not a WSAPage yields null instead
                    // of throwing.
                    var wsapage = page as WSAPage;
                    if (wsapage is null)
                    {
                        return null;
                    }

                    return new WsaPageDetail(page)
                    {
                        OpenTarget = wsapage.OpenTarget,
                    };

                // Every other page type yields null, even after passing the access check.
                default:
                    return null;
            }
        }
    }
}
