using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Capture.Devices
{
    /// <summary>
    /// The registry of capture devices; the licence limits how many may be registered.
    /// </summary>
    public interface ICaptureDevicesService
    {
        Task<IEnumerable<IDevice>> GetAll();

        /// <summary>
        /// The device with this id, or null when none is registered under it.
        /// </summary>
        Task<IDevice> Get(DeviceId id);

        /// <summary>
        /// The device registered with this serial, or null.
        /// </summary>
        Task<IDevice> ForSerial(string serial);

        /// <summary>
        /// Registers a device by its serial; null when the licence allows no further device.
        /// </summary>
        Task<IDevice> Register(string serial);

        /// <summary>
        /// Removes the device with this id; false when none was registered under it.
        /// </summary>
        Task<bool> TryRevoke(Guid id);
    }
}
