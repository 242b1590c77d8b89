/*
 * Resolves the address a quick-link page points to for a given user, as a MediatR request that
 * returns a string. The Handler looks the page up by id and checks that the user may view it, then
 * chooses what to do by the page's link type. For a URL link, the target is run through the filter
 * processor when it contains filters, using a filter context built for that user.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.QuickLinks;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.QuickLinks;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Runtime;
using MediatR;

namespace WelroMex.MVC.Pages.QuickLinks
{
    public static class GetLink
    {
        public class Request : IRequest<string>
        {
            public string Id { get; }
            public IPrincipal User { get; }

            public Request(string id, IPrincipal user)
            {
                Id = id;
                User = user;
            }
        }

        public class Handler : IRequestHandler<Request, string>
        {
            private readonly IPageManagementService _pageManagement;
            private readonly IPermissionsService _authz;

            public Handler(IPageManagementService pageManagement, IPermissionsService authz)
            {
                _pageManagement = pageManagement;
                _authz = authz;
            }

            public Task<string> Handle(Request request, CancellationToken cancellationToken)
            {
                // guard has to run first, because it supplies the page through its out parameter
                // and throws before any link is resolved.
                guard(request, out var page);

                return getLink(page, request.User);
            }

            private void guard(Request request, out IQuickLinkPage page)
            {
                page = _pageManagement.GetPages().GetPage<IQuickLinkPage>(request.Id);

                if (page == null)
                {
                    throw new InvalidOperationException("Could not find page " + request.Id);
                }
                
                // The missing-page and denied-access cases throw the same message, so a caller
                // cannot tell an unauthorized page from an absent one.
                if (!_authz.Authorize(request.User, QuickLinkResource.ForPage(page.Id),
                    "http://webapps.prirator.com/authorization/operations/quickLinks/page#view"))
                {
                    throw new InvalidOperationException("Could not find page " + request.Id);
                }
            }

            private async Task<string> getLink(IQuickLinkPage page, IPrincipal user)
            {
                // Only IUrlLink is handled, and any other link type, including a null link, falls
                // to the default branch and throws.
                switch (page.Link)
                {
                    case IUrlLink urlLink:
                        return await getUrlLink(user, urlLink);
                    default:
                        throw new NotSupportedException("Link type is not currently supported");
                }
            }

            private static async Task<string> getUrlLink(IPrincipal user, IUrlLink urlLink)
            {
                var ctx = new FilterContextBuilderFactory()
                    .Default()
                    .AddUser(user)
                    .Build();

                // A target without filters is returned unchanged, although the filter context
                // above has already been built.
                if (FilterHelper.ContainsFilters(urlLink.Target))
                {
                    var filterProcessor = new FilterHelper(ctx);
                    return await filterProcessor.Process(urlLink.Target);
                }

                return urlLink.Target;
            }
        }
    }
}
