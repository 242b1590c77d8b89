/*
 * Returns the id and name of one file on a monitored observee, for callers that may view the page.
 * The guard checks the view permission on the page's monitoring resource and whether the observee
 * allows file downloads. Only then does the handler look the observee up again and ask its query
 * resolver for the file node. The node is mapped into a FileNodeInformation that also carries the
 * observee's id.
 */
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Monitoring;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Monitoring.Query;
using WelroMex.API.Pages.Monitoring.Models;
using MediatR;
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.API.Pages.Monitoring.Requests
{
    public static class GetFileInformation
    {
        public class Request : IRequest<FileNodeInformation>
        {
            public string PageId { get; }
            public string ObserveeId { get; }
            public string FileId { get; }
            public IPrincipal User { get; }

            public Request(string pageId, string observeeId, string fileId, IPrincipal user)
            {
                PageId = pageId;
                ObserveeId = observeeId;
                FileId = fileId;
                User = user;
            }
        }

        public class Handler : IRequestHandler<Request, FileNodeInformation>
        {
            private readonly IObserveeQueryResolver _resolver;
            private readonly IPermissionsService _permissions;
            private readonly IPageManagementService _pageManagement;

            public Handler(IObserveeQueryResolver resolver, IPermissionsService permissions, IPageManagementService pageManagement)
            {
                _resolver = resolver;
                _permissions = permissions;
                _pageManagement = pageManagement;
            }

            public async Task<FileNodeInformation> Handle(Request request, CancellationToken cancellationToken)
            {
                // The guard has to run first, so that no node is fetched for a user without view
                // rights or for an observee that does not allow downloads.
                await guard(request);

                // The guard has already called getObservee once, so this is a second lookup of the
                // page and the observee for the same request.
                var observee = getObservee(request);

                // The cancellation token is passed on here, so cancelling the request can stop the
                // node lookup.
                var fileNode = await _resolver.For(observee).GetNode(observee, request.FileId, cancellationToken);

                return new FileNodeInformation()
                {
                    Id = fileNode.Id,
                    Name = fileNode.Name,
                    ObserveeId = observee.Id.ToString("D")
                };
            }

            /// <summary>
            /// The lookup fails on a missing page, a non-Guid observee id or a missing observee,
            /// and each case throws InvalidOperationException.
            /// </summary>
            private IObservee getObservee(Request request)
            {
                var page = _pageManagement.GetPages().OfType<IMonitoringPage>()
                               .FirstOrDefault(p => p.Id == request.PageId) ??
                           throw new InvalidOperationException();

                if (!Guid.TryParse(request.ObserveeId, out var observeeId))
                {
                    throw new InvalidOperationException("Observee Id is invalid");
                }

                return page.Observees.FirstOrDefault(o => o.Id == observeeId) ??
                       throw new InvalidOperationException("Observee could not be found");
            }

            private async Task guard(Request request)
            {
                // The permission is checked against the request's own User for the page's
                // monitoring resource and the view operation.
                if (!_permissions.Authorize(request.User, MonitoringResource.ForPage(request.PageId),
                    "http://webapps.prirator.com/authorization/operations/monitoring/page#view"))
                {
                    // Both guard failures throw a bare InvalidOperationException, so callers
                    // cannot tell from the message which check failed.
                    throw new InvalidOperationException();
                }

                // This can also throw the lookup errors from getObservee before the download flag
                // is read.
                if (!getObservee(request).AllowDownloadingFiles)
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
