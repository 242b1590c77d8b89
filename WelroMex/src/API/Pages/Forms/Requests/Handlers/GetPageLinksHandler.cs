/*
 * Returns the form links of a forms page as an array of id, name and public flag, after checking
 * that the request's user may view that page. A linked forms page is rejected with
 * InvalidOperationException, and so is a failed permission check, so callers cannot tell the two
 * apart by exception type. Lookup and mapping are synchronous, and the array is wrapped in a
 * completed task.
 */
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using WelroMex.API.Pages.Forms.Models;
using MediatR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.API.Pages.Forms.Requests.Handlers
{
    public class GetPageLinksHandler : IRequestHandler<GetPageLinks, Link[]>
    {
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly IPermissionsService _authz;

        public GetPageLinksHandler(IPageLocator<IFormsPage> pageLocator, IPermissionsService authz)
        {
            _pageLocator = pageLocator;
            _authz = authz;
        }

        public Task<Link[]> Handle(GetPageLinks request, CancellationToken cancellationToken)
        {
            var page = guardPage(request);

            // Reached only after guardPage succeeds, so the linked-page test never runs for an
            // unauthorized user.
            if (page is ILinkedFormsPage)
            {
                throw new InvalidOperationException();
            }

            var links = page.Links;

            return Task.FromResult(getModel(links));
        }

        private Link[] getModel(System.Collections.Generic.IEnumerable<IFormLink> links)
        {
            // Each link id is turned into text with ToString, and the array keeps the order in
            // which the page's links are enumerated.
            return links.Select(link => new Link
            {
                Id = link.Id.ToString(),
                Name = link.Name,
                Public = link.IsPublic
            }).ToArray();
        }

        private IFormsPage guardPage(GetPageLinks request)
        {
            var page = _pageLocator.GetPage(request.PageId);

            if (!_authz.Authorize(request.User, FormsResource.ForPage(page.Id), Operations.ForPage.View))
            {
                throw new InvalidOperationException();
            }

            return page;
        }
    }
}
