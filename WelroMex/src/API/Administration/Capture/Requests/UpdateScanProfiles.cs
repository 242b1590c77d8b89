/*
 * Replaces the stored scan profiles with the array in the request by passing it straight to
 * SaveScanProfiles. It then returns the completed Unit.Task, since nothing is awaited. No
 * validation of the profiles happens in this handler; the request simply holds the array it was
 * given.
 */
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.ScanProfiles;
using WelroMex.Administration.ScanProfiles;
using MediatR;

#pragma warning disable CS1998

namespace WelroMex.API.Administration.Capture.Requests
{
    public static class UpdateScanProfiles
    {
        public class Request : IRequest
        {
            public ScanProfile[] Profiles { get; }

            public Request(ScanProfile[] profiles)
            {
                Profiles = profiles;
            }
        }

        public class Handler : IRequestHandler<Request, Unit>
        {
            private readonly IScanProfileService _service;

            public Handler(IScanProfileService service)
            {
                _service = service;
            }

            public Task<Unit> Handle(Request request, CancellationToken cancellationToken)
            {
                _service.SaveScanProfiles(request.Profiles);

                return Unit.Task;
            }
        }
    }
}
