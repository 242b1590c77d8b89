/*
 * Lists the search subjects a user may query, one per indexing page. Each subject carries that
 * page's metadata fields followed by fixed file and history parameters. With a page id, only that
 * page is checked: an unauthorised user gets UnauthorizedAccessException, and an unknown page
 * gives an empty array. Without one, every indexing page the user may search is returned, and
 * pages the user may not search are silently left out.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using WelroMex.API.Pages.Indexing.Models;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public static class SearchParameters
    {
        public class Request : IRequest<SearchSet>
        {
            /// <summary>
            /// A null pageId asks for all searchable pages rather than one.
            /// </summary>
            public Request(IPrincipal user, string pageId = null)
            {
                PageId = pageId;
                User = user;
            }

            public string PageId { get; }
            public IPrincipal User { get; }
        }

        internal class Handler : IRequestHandler<Request, SearchSet>
        {
            private readonly IPageManagementService _pageManagement;
            private readonly IPermissionsService _authz;

            public Handler(IPageManagementService pageManagement, IPermissionsService authz)
            {
                _pageManagement = pageManagement;
                _authz = authz;
            }

            public async Task<SearchSet> Handle(Request message, CancellationToken ct)
            {
                // The result is built synchronously; nothing in this handler awaits.
                return new SearchSet
                {
                    Subjects = message.PageId == null ? getAllPages(message.User) : getPage(message.PageId, message.User)
                };
            }

            /// <summary>
            /// Fixed parameters every page offers for searching on file name and id.
            /// </summary>
            private static SearchParameter[] getFileParameters()
            {
                return new[]
                {
                    new SearchParameter {Id = "name", Name = "Filename", Type = SearchParameter.Types.File},
                    new SearchParameter {Id = "id", Name = "Id", Type = SearchParameter.Types.File}
                };
            }

            /// <summary>
            /// Fixed parameters every page offers for searching history by event type and user.
            /// </summary>
            private static SearchParameter[] getHistoryParameters()
            {
                return new[]
                {
                    new SearchParameter {Id = "event", Name = "Event Type", Type = SearchParameter.Types.History},
                    new SearchParameter {Id = "user", Name = "User", Type = SearchParameter.Types.History}
                };
            }

            private SearchSubject[] getPage(string pageId, IPrincipal user)
            {
                // Permission is checked before the lookup, so a user without search rights is
                // refused even for a page id that does not exist.
                if (!_authz.Authorize(user,
                    IndexingResource.ForPage(pageId),
                    "http://webapps.prirator.com/authorization/operations/indexing/page#search"))
                {
                    throw new UnauthorizedAccessException();
                }
                
                var page = _pageManagement
                    .GetPages()
                    .OfType<IIndexingPage>()
                    .FirstOrDefault(p => p.Id == pageId);

                if (page == null)
                {
                    // A missing or non-indexing page gives an empty set rather than an error.
                    return Array.Empty<SearchSubject>();
                }

                return new[] {buildPageSubject(page)};
            }

            private static SearchSubject buildPageSubject(IIndexingPage page)
            {
                // Each configured field becomes a metadata parameter whose id is the field name
                // and whose label is the display name.
                var pageParameters = page
                    .Fields
                    .Select(f => f)
                    .Select(m => new SearchParameter
                    {
                        Id = m.FieldName,
                        Name = m.DisplayName,
                        Type = SearchParameter.Types.Metadata
                    });

                // Order matters to callers listing the parameters: page metadata first, then the
                // file parameters, then the history parameters.
                var allOptions = new[]
                {
                    pageParameters,
                    getFileParameters(),
                    getHistoryParameters()
                };

                var parameters = allOptions.SelectMany(i => i)
                    .ToArray();

                       return new PageSubject
                       {
                           Id = page.Id,
                           Name = page.Name,
                           Parameters = parameters
                       };
            }

            private SearchSubject[] getAllPages(IPrincipal user)
            {
                // The same search permission as for a single page is applied per page, filtering
                // instead of throwing.
                return _pageManagement
                    .GetPages()
                    .OfType<IIndexingPage>()
                    .Where(page => _authz.Authorize(
                            user,
                            IndexingResource.ForPage(page.Id),
                            "http://webapps.prirator.com/authorization/operations/indexing/page#search")
                    )
                    .Select(buildPageSubject)
                    .ToArray();
            }
        }
    }
}
