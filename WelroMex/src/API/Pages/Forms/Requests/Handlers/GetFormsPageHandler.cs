/*
 * Looks up a forms page by id, checks that the requesting user may view it, and returns a model
 * holding only its id and name. A linked forms page passes the same permission check but yields a
 * null result instead of a model. The work is synchronous, so results are wrapped in completed
 * tasks.
 */
using MediatR;
using System;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using WelroMex.API.Pages.Forms.Models;

namespace WelroMex.API.Pages.Forms.Requests.Handlers
{
    public class GetFormsPageHandler : IRequestHandler<GetFormsPage, FormsPage>
    {
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly IPermissionsService _authz;

        public GetFormsPageHandler(IPageLocator<IFormsPage> pageLocator, IPermissionsService authz)
        {
            _pageLocator = pageLocator;
            _authz = authz;
        }

        public Task<FormsPage> Handle(GetFormsPage request, CancellationToken cancellationToken)
        {
            var page = _pageLocator.GetPage(request.PageId);

            // Authorization runs before the linked-page test, so a user without view rights gets
            // UnauthorizedAccessException for a linked page as well.
            guard(request.User, page);

            if (page is ILinkedFormsPage _)
            {
                return Task.FromResult<FormsPage>(null);
            }

            return generateModel(page);
        }

        private void guard(IPrincipal user, IFormsPage page)
        {
            // The check is for the View operation on the forms resource scoped to this page's id,
            // and the user comes from the request, not from an injected principal.
            if (!_authz.Authorize(user, FormsResource.ForPage(page.Id), Operations.ForPage.View))
            {
                throw new UnauthorizedAccessException();
            }
        }

        private Task<FormsPage> generateModel(IFormsPage page)
        {
            return Task.FromResult(new FormsPage
            {
                Id = page.Id,
                Name = page.Name
            });
        }
    }
}
