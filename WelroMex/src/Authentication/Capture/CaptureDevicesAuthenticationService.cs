/*
 * Hands out GUID tokens to capture devices identified by serial number and resolves tokens back to
 * devices. Tokens live only in an in-process dictionary from token to device id. GetToken fills
 * that map and ForToken reads it, so tokens last only as long as this instance. Serials unknown to
 * the device service are registered before a token is issued.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using PriraTor.WebApps.Capture.Devices;
using Serilog;

namespace WelroMex.Authentication.Capture
{
       public class CaptureDevicesAuthenticationService : ICaptureDevicesAuthenticationService
        {
                private readonly ICaptureDevicesService _deviceService;
                private readonly IDictionary<Guid, DeviceId> _keys = new Dictionary<Guid, DeviceId>();
                private readonly ILogger _logger = Log.ForContext<CaptureDevicesAuthenticationService>();

                public CaptureDevicesAuthenticationService(ICaptureDevicesService deviceService)
                {
                        _deviceService = deviceService;
                }

                public Task<IDevice> ForToken(Guid key)
                {
                        // An unknown token resolves to a completed task holding null, not an
                        // exception.
                        if (_keys.TryGetValue(key, out var deviceId))
                        {
                                return _deviceService.Get(deviceId);
                        }

                        return Task.FromResult<IDevice>(null);
                }

                public async Task<(Guid, IDevice)?> GetToken(string serial)
                {
                        var device = await _deviceService.ForSerial(serial);
                        if (device != null)
                        {
                                // A known device that already holds a token gets that same token
                                // back. A known device without one falls through and receives a
                                // fresh token.
                                if (_keys.Values.Any(id => id == device.Id))
                                {
                                        var foundKey = _keys.FirstOrDefault(k => k.Value == device.Id).Key;

                                        return (foundKey, device);
                                }
                        }
                        else
                        {
                                device = await _deviceService.Register(serial);
                                if (device == null)
                                {
                                        // A null result from registration is taken as a refusal:
                                        // null is returned and no token is stored.
                                        _logger.Warning("Failed to get device token. Has the device limit been reached?");
                                        return null;
                                }
                        }

                        // A device reaches this point only when it has no token yet, so each
                        // device ends up mapped by one token.
                        var key = Guid.NewGuid();
                        _keys.Add(key, device.Id);

                        return (key, device);
                }
        }
}
