/*
 * Builds the capture device list for the administration API. The handler reads every registered
 * device from the capture service and asks MediatR for each device's last capture activity. It
 * maps the devices to API models with a shared AutoMapper instance and attaches last-connected
 * times by device Id. The license module check decides whether the device list is returned and
 * supplies the device limit, while the registered count is filled in either way.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using WelroMex.API.Administration.Capture.Models;
using PriraTor.WebApps.Capture.Devices;
using PriraTor.WebApps.Capture.Throughput.Queries;
using PriraTor.WebApps.Licensing;
using MediatR;
using NodaTime;
using CaptureDevice = WelroMex.API.Administration.Capture.Models.CaptureDevice;

namespace WelroMex.API.Administration.Capture.Requests
{
    public static class GetDevices
    {
        public class Request : IRequest<CaptureDevices>
        {
        }

        public class Handler : IRequestHandler<Request, CaptureDevices>
        {
            private readonly ICaptureDevicesService _captureDevicesService;
            private readonly ILicenseManager _license;
            private readonly IMediator _mediator;
            /// <summary>
            /// Built once when the Handler type is initialized and shared by every handler
            /// instance.
            /// </summary>
            private static readonly IMapper _mapper = createMapper();

            private static IMapper createMapper()
            {
                return new MapperConfiguration(expression =>
                {
                    expression.CreateMap<IDevice, CaptureDevice>();
                    // Any Instant member on a device is converted to a DateTimeOffset with zero
                    // offset during mapping.
                    expression.CreateMap<Instant, DateTimeOffset>().ConvertUsing(instant => instant.ToDateTimeOffset());
                }).CreateMapper();
            }            

            public Handler(ICaptureDevicesService captureDevicesService, ILicenseManager license, IMediator mediator)
            {
                _captureDevicesService = captureDevicesService;
                _license = license;
                _mediator = mediator;
            }

            public async Task<CaptureDevices> Handle(Request request, CancellationToken cancellationToken)
            {
                var enabled = captureEnabled(out var total);
                // Materialized once, so the Id list sent to the query and the mapping below both
                // use the same device set.
                var allDevices = (await _captureDevicesService.GetAll()).ToArray();
                var lastCaptureActivities =
                    (await _mediator.Send(new LastCaptureActivityForDeviceQuery(allDevices.Select(d => d.Id).ToArray()), cancellationToken)).ToArray();

                var devices = _mapper.Map<CaptureDevice[]>(allDevices);
                foreach (var device in devices)
                {
                    // Activities are pairs of device Id to last activity. A device with no entry
                    // keeps whatever LastConnected the mapping gave it.
                    if (lastCaptureActivities.Any(c => c.Key == device.Id))
                    {
                        device.LastConnected = lastCaptureActivities.First(d => d.Key == device.Id).Value;
                    }
                }

                // When capture is not enabled, Devices is null, but Registered still counts the
                // mapped devices and Limit still reports the licensed total.
                return new CaptureDevices
                {
                    Devices = enabled ? devices : null,
                    Registered = devices != null ? devices.Length : 0,
                    Enabled = enabled,
                    Limit = total
                };
            }

            private bool captureEnabled(out int total)
            {
                if (!_license.TryGetModule("MCD", out var module) || !module.Enabled)
                {
                    total = 0;
                    return true;
                }

                var enabled = module.Enabled;
                // Reads the Devices option as the licensed limit. For example, a value of "25"
                // gives total 25 and returns true, while a missing or non-numeric option gives 0
                // and returns false.
                total = enabled ? int.TryParse(module.Options.FirstOrDefault(option => option.Name == "Devices")?.Value, out var option) ? option : 0 : 0;
                return enabled && total != 0;
            }               
        }
    }
}
