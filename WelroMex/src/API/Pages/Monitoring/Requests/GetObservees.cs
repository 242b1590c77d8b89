/*
 * Lists the enabled observees of one monitoring page, giving each one's type, last modified time
 * and item count. Handle checks the view permission for the page and looks the page up among all
 * managed pages. It then queries every enabled observee concurrently through getObservee, which
 * picks a query service for each observee and maps the returned node into a NodeSummary.
 */
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using PriraTor.WebApps.Administration.Pages.Monitoring;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Monitoring.Query;
using WelroMex.API.Pages.Monitoring.Models;
using WelroMex.Pages;
using MediatR;
using Serilog;
using IPageManagementService = PriraTor.WebApps.Administration.Pages.IPageManagementService;

namespace WelroMex.API.Pages.Monitoring.Requests
{
    public static class GetObservees
    {
        public class Request : IRequest<NodeSummary[]>
        {
            public string PageId { get; }
            public IPrincipal User { get; }

            public Request(string pageId, IPrincipal user)
            {
                PageId = pageId;
                User = user;
            }
        }

        public class Handler : IRequestHandler<Request, NodeSummary[]>
        {
            private readonly IPageManagementService _pageManagement;
            private readonly IObserveeQueryResolver _observeeQueryResolver;
            private readonly IPermissionsService _authz;
            /// <summary>
            /// Logger tagged with the Handler type as its source context.
            /// </summary>
            private readonly ILogger _logger = Log.ForContext<Handler>();

            public Handler(IPageManagementService pageManagement, IObserveeQueryResolver observeeQueryResolver, IPermissionsService authz)
            {
                _pageManagement = pageManagement;
                _observeeQueryResolver = observeeQueryResolver;
                _authz = authz;
            }

            public async Task<NodeSummary[]> Handle(Request request, CancellationToken cancellationToken)
            {
                _logger.Debug("Checking user can access monitor page");

                // Authorization runs before the page lookup, so an unauthorized caller gets
                // InvalidOperationException even for a page id that does not exist.
                if (!_authz.Authorize(
                    request.User,
                    MonitoringResource.ForPage(request.PageId),
                    "http://webapps.prirator.com/authorization/operations/monitoring/page#view"
                    ))
                {
                    throw new System.InvalidOperationException();
                }

                // Only pages implementing IMonitoringPage can match, and the first one with the
                // given id is used.
                var page = _pageManagement.GetPages()
                    .OfType<IMonitoringPage>()
                    .FirstOrDefault(p => p.Id == request.PageId);

                if (page == null)
                {
                    throw new AppPageNotFoundException(request.PageId);
                }

                // Select starts every node query at once and WhenAll waits for all of them; the
                // array keeps the observee order, and if any query throws, the awaited task
                // throws.
                return await Task.WhenAll(
                    page.Observees
                        .Where(o => o.Enabled)
                        .Select(async obs => await getObservee(obs, cancellationToken)));
            }

            private async Task<NodeSummary> getObservee(IObservee obs, CancellationToken cancellationToken)
            {
                // The resolver supplies the query service for this observee, and the node is
                // fetched with a null second argument.
                var queryService = _observeeQueryResolver.For(obs);
                var node = await queryService.GetNode(obs, default(string), cancellationToken);

                return new NodeSummary
                {
                    Id = obs.Id.ToString(),
                    Name = obs.Name,
                    Type = getObserveeType(obs),
                    Modified = node.Modified,
                    Count = node.Items,
                };
            }

            /// <summary>
            /// Names the observee kind for the client; any observee type other than the two handled
            /// yields null.
            /// </summary>
            private static string getObserveeType(IObservee obs)
            {
                switch (obs)
                {
                    case DirectoryObservee _:
                        return "directory";
                    case IndexingObservee _:
                        return "indexing";
                    default:
                        return null;
                }
            }
        }
    }
}
