using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using PriraTor.WebApps.Capture.Devices;

namespace PriraTor.WebApps.Capture.Throughput.Queries
{
    /// <summary>
    /// The time of the last capture of each of the devices, keyed by device id; devices that never
    /// captured are left out.
    /// </summary>
    public class LastCaptureActivityForDeviceQuery : IRequest<IEnumerable<KeyValuePair<Guid, DateTimeOffset>>>
    {
        public LastCaptureActivityForDeviceQuery(DeviceId[] devices)
        {
            Devices = devices;
        }

        public DeviceId[] Devices { get; }
    }

    public class LastCaptureActivityForDeviceQueryHandler : IRequestHandler<LastCaptureActivityForDeviceQuery, IEnumerable<KeyValuePair<Guid, DateTimeOffset>>>
    {
        private readonly ThroughputRepository _repository;

        public LastCaptureActivityForDeviceQueryHandler(ThroughputRepository repository)
        {
            _repository = repository;
        }

        public Task<IEnumerable<KeyValuePair<Guid, DateTimeOffset>>> Handle(LastCaptureActivityForDeviceQuery request, CancellationToken cancellationToken)
        {
            return _repository.LastCaptures(request.Devices, cancellationToken);
        }
    }
}
