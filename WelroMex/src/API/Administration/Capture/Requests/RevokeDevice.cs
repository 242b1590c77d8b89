/*
 * Revokes a capture device by id. The request's string id is parsed into a Guid and passed to the
 * device service's TryRevoke. A false result raises InvalidOperationException saying the device
 * does not exist; otherwise Unit is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Capture.Devices;
using MediatR;


namespace WelroMex.API.Administration.Capture.Requests
{
    public static class RevokeDevice
    {
        public class Request : IRequest
        {
            public string Id { get; }

            public Request(string id)
            {
                Id = id;
            }
        }

        public class Handler : IRequestHandler<Request, Unit>
        {
            private readonly ICaptureDevicesService _captureDeviceService;

            public Handler(ICaptureDevicesService captureDeviceService)
            {
                _captureDeviceService = captureDeviceService;
            }

            public async Task<Unit> Handle(Request request, CancellationToken cancellationToken)
            {
                // The Guid constructor throws FormatException for a string that is not a Guid, and
                // ArgumentNullException for null, before the service is reached.
                var deviceId = new Guid(request.Id);

                if (await _captureDeviceService.TryRevoke(deviceId) == false)
                {
                    throw new InvalidOperationException("Capture Device does not exist");
                }

                return Unit.Value;
            }
        }
    }
}
