/*
 * Streams the contents of one file held by a monitored observee back to the caller through
 * MediatR. The handler finds the monitoring page by id and the observee on that page by Guid. It
 * then has the query resolver chosen for that observee copy the file node's bytes into a
 * MemoryStream. The stream is rewound and returned for the caller to read and dispose.
 */
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Monitoring;
using PriraTor.WebApps.Monitoring.Query;
using MediatR;
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.API.Pages.Monitoring.Requests
{
    public static class GetFileData
    {
        public class Request : IRequest<Stream>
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

        public class Handler : IRequestHandler<Request, Stream>
        {
            private readonly IPageManagementService _pageManagement;
            private readonly IObserveeQueryResolver _resolver;

            public Handler(IPageManagementService pageManagement, IObserveeQueryResolver resolver)
            {
                _pageManagement = pageManagement;
                _resolver = resolver;
            }

            public Task<Stream> Handle(Request request,
                CancellationToken cancellationToken)
            {
                var observee = getObservee(request);

                // The whole file is buffered in memory, so memory use grows with the file size.
                var stream = new MemoryStream();
                _resolver.For(observee).ReadFileNodeData(observee, request.FileId, stream);
                // The resolver leaves the position at the end of the written data, and resetting
                // it to zero lets the caller read from the first byte instead of getting an
                // immediate end of stream.
                stream.Position = 0;

                // The work is synchronous, so the filled stream is wrapped in a completed task,
                // and the cast makes the result a Task<Stream> rather than a Task<MemoryStream>.
                return Task.FromResult(stream as Stream);
            }

            /// <summary>
            /// Throws InvalidOperationException in three cases: no monitoring page has the id (with
            /// no message), the observee id is not a Guid, or the page has no observee with that
            /// Guid.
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
        }
    }
}
