/*
 * Returns a page's custom CSS, plus its link's CSS when the page is linked, after checking that
 * the caller may see the page. Handle first runs guardPage, which looks the page up by id and
 * turns a disabled page into null, which then becomes an InvalidOperationException. Pages with a
 * public link pass without an authorization check. Any other page needs the permissions service to
 * grant the forms-page view operation, or an UnauthorizedAccessException is thrown. buildModel
 * then decodes both stored CSS values from Base64.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using WelroMex.MVC.Forms.Fields.Vue;
using MediatR;
using WelroMex.MVC.Pages.Forms.Models;
using WelroMex.MVC.Shared.Fields;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Util.Encoding;

namespace WelroMex.MVC.Pages.Forms.Requests.Handlers
{
    public class GenerateCssHandler : IRequestHandler<GenerateCss, CssModel>
    {

        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly IPermissionsService      _authz;
        private readonly EncodingHelper           _encodingHelper;

        public GenerateCssHandler(
            IPageLocator<IFormsPage>       pageLocator,
            UrlHelper                      urlHelper,
            IMediator                      mediator,
            IMetadataToFieldMapper         imfMapper,
            IPermissionsService            authz,
            VuePaymentProviderFactory      vuePaymentProviderFactory,
            EncodingHelper                 encodingHelper)
        {
            _pageLocator = pageLocator;
            _authz = authz;
            _encodingHelper = encodingHelper;
        }

        public async Task<CssModel> Handle(GenerateCss request, CancellationToken cancellationToken)
        {
            var page = guardPage(request, request.User);

            if (page == null)
            {
                throw new InvalidOperationException();
            }

            return await buildModel(page, cancellationToken);
        }

        private IFormsPage guardPage(GenerateCss request, System.Security.Principal.IPrincipal user)
        {
            var page = _pageLocator.GetPage(request.Id);

            // A disabled page yields null, which Handle reports as InvalidOperationException
            // rather than as an authorization failure.
            if (!page.Enabled)
            {
                return null;
            }

            // Public links skip the permission check entirely, and the linked out value is
            // discarded here.
            if (isPublicLinked(page, out var _))
            {
                return page;
            }

            // The resource is built from the id returned by GetBasePage, not from the page's own
            // id.
            return _authz.Authorize(
                        user
                       , FormsResource.ForPage(page.GetBasePage().Id)
                       , "http://webapps.prirator.com/authorization/operations/forms/page#view")
                    ? page
                    : throw new UnauthorizedAccessException();
        }

        private static bool isPublicLinked(IFormsPage page, out ILinkedFormsPage linked)
        {
            linked = null;

            // Non-linked pages, and linked pages whose link is not public, return false with
            // linked left null.
            if (page is ILinkedFormsPage match && match.Link.IsPublic)
            {
                linked = match;
                return true;
            }

            return false;
        }

        private async Task<CssModel> buildModel(IFormsPage page, CancellationToken cancellationToken)
        {
            var linked = page as ILinkedFormsPage;

            return new CssModel()
                        {
                            PageCustomCss = _encodingHelper.FromBase64(page.CustomCss),
                            LinkCustomCss = _encodingHelper.FromBase64(linked?.Link.CustomCss)
                        };
        }
    }
}
