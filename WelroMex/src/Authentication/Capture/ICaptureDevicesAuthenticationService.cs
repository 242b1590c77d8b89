/*
 * Maps between capture devices and Guid tokens: a token resolves to a device, and a serial
 * resolves to a token-and-device pair, or null.
 */
using PriraTor.WebApps.Capture.Devices;
using System;
using System.Threading.Tasks;

namespace WelroMex.Authentication.Capture
{
    public interface ICaptureDevicesAuthenticationService
    {
        Task<IDevice> ForToken(Guid key);
        Task<(Guid, IDevice)?> GetToken(string serial);
    }
}
