/*
 * Returns all scan profiles from the scan-profile service as an array, wrapped in an already
 * completed task because no work is awaited. The request carries no parameters.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.ScanProfiles;
using WelroMex.Administration.ScanProfiles;
using MediatR;

#pragma warning disable CS1998

namespace WelroMex.API.Administration.Capture.Requests
{
    public static class GetProfiles
    {
        public class Request : IRequest<ScanProfile[]>
        {
            public Request()
            {
            }
        }

        public class Handler : IRequestHandler<Request, ScanProfile[]>
        {
            private readonly IScanProfileService _service;

            public Handler(IScanProfileService service)
            {
                _service = service;
            }

            public Task<ScanProfile[]> Handle(Request request, CancellationToken cancellationToken)
            {
                // ToArray builds the array before the task is created, so the caller receives a
                // finished array.
                return Task.FromResult(_service.GetScanProfiles().ToArray());
            }
        }
    }
}
