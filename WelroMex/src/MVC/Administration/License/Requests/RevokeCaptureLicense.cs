/*
 * Revokes a capture device licence by id through MediatR: the Request carries the id as a string,
 * and the Handler parses it to a Guid and asks the capture devices service to revoke it, turning a
 * false result into an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Capture.Devices;
using MediatR;

namespace WelroMex.MVC.Administration.License.Requests
{
    public static class RevokeCaptureLicense
    {
        public class Request : IRequest
        {
            public Request(string id)
            {
                Id = id;
            }

            public string Id { get; }
        }

        public class Handler : IRequestHandler<Request>
        {
            private readonly ICaptureDevicesService _captureDeviceService;

            public Handler(ICaptureDevicesService captureDeviceService)
            {
                _captureDeviceService = captureDeviceService;
            }

            public async Task<Unit> Handle(Request request, CancellationToken cancellationToken)
            {
                // new Guid throws FormatException on a malformed id and ArgumentNullException on a
                // null one, so bad input fails before the service is called.
                var id = new Guid(request.Id);

                var deviceExists = await _captureDeviceService.TryRevoke(id);

                if (!deviceExists)
                {
                    throw new InvalidOperationException("Capture Device does not exist");
                }

                return Unit.Value;
            }
        }
    }
}
