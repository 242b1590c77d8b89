/*
 * Keeps the registry of capture devices as an XML list that is loaded once into memory and
 * rewritten whole on each change. Every public method takes the same one-slot semaphore, so reads,
 * registrations and revocations never interleave on the cached list. Register returns the known
 * device for a serial already present, and otherwise adds a device with a new GUID only while the
 * count stays under the limit from the licence's capture module; TryRevoke removes devices by
 * GUID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Licensing;
using Serilog;

namespace PriraTor.WebApps.Capture.Devices
{
    /// <summary>
    /// Keeps the registered capture devices in an XML file (an app-relative path such as
    /// "~/App_Data/_internal/devices.xml"). The licence module "MCD" with its "Devices" option sets
    /// how many devices may be registered.
    /// </summary>
    public class CaptureDeviceService : ICaptureDevicesService
    {
        internal const string Module = "MCD";
        private const string DevicesOption = "Devices";

        /// <summary>
        /// Built once and shared: a serializer constructed with an XmlRootAttribute is not cached
        /// by .NET, so constructing one per call would generate a new serializer each time.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<Device>), new XmlRootAttribute("Devices"));

        private readonly string _path;
        private readonly ILicenseManager _licenseManager;
        /// <summary>
        /// Guards both the cached list and the file; a SemaphoreSlim is used because the methods
        /// await it, which a lock statement does not allow.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private readonly ILogger _logger = Log.ForContext<CaptureDeviceService>();
        /// <summary>
        /// Null until the first load; afterwards it is the in-memory copy that all methods read and
        /// change, so edits made to the file by anything else are not seen by this instance.
        /// </summary>
        private List<Device> _devices;

        public CaptureDeviceService(string path, IPathResolverHelper pathResolver, ILicenseManager licenseManager)
        {
            // The path is resolved once here; load and save both use the resolved file path.
            _path = pathResolver.Resolve(path);
            _licenseManager = licenseManager;
        }

        /// <summary>
        /// ToArray copies the list while the lock is held, so callers never enumerate the shared
        /// list after it is released.
        /// </summary>
        public Task<IEnumerable<IDevice>> GetAll() => read(devices => (IEnumerable<IDevice>) devices.ToArray());

        public Task<IDevice> Get(DeviceId id) => read(devices => (IDevice) devices.FirstOrDefault(d => (DeviceId) d.Guid == id));

        public Task<IDevice> ForSerial(string serial) => read(devices => (IDevice) devices.FirstOrDefault(d => d.Serial == serial));

        public async Task<IDevice> Register(string serial)
        {
            await _lock.WaitAsync();
            try
            {
                var devices = load();
                var existing = devices.FirstOrDefault(d => d.Serial == serial);
                // Registering a known serial again returns the same device and id without counting
                // against the limit.
                if (existing != null)
                {
                    return existing;
                }

                var limit = deviceLimit();
                // A limit of 0 (module missing or disabled, option absent or not a number) refuses
                // every new device; with a limit of 3 and 3 registered, the fourth serial gets
                // null.
                if (devices.Count >= limit)
                {
                    _logger.Warning("Capture device {serial} not registered: {count} of {limit} licensed devices are registered", serial, devices.Count, limit);
                    return null;
                }

                var device = new Device { Guid = Guid.NewGuid(), Serial = serial };
                devices.Add(device);
                save(devices);
                _logger.Information("Registered capture device {serial} as {deviceId}", serial, device.Guid);
                return device;
            }
            finally
            {
                _lock.Release();
            }
        }

        public async Task<bool> TryRevoke(Guid id)
        {
            await _lock.WaitAsync();
            try
            {
                var devices = load();
                // When nothing was removed there is nothing to save, so the file is not rewritten.
                if (devices.RemoveAll(d => d.Guid == id) == 0)
                {
                    return false;
                }

                save(devices);
                _logger.Information("Revoked capture device {deviceId}", id);
                return true;
            }
            finally
            {
                _lock.Release();
            }
        }

        private int deviceLimit()
        {
            if (!_licenseManager.TryGetModule(Module, out var module) || !module.Enabled)
            {
                return 0;
            }

            return int.TryParse(module.Options.FirstOrDefault(option => option.Name == DevicesOption)?.Value, out var limit) ? limit : 0;
        }

        private async Task<T> read<T>(Func<List<Device>, T> query)
        {
            await _lock.WaitAsync();
            try
            {
                // The query runs while the lock is held, so it never sees the list halfway through
                // a change.
                return query(load());
            }
            finally
            {
                _lock.Release();
            }
        }

        private List<Device> load()
        {
            if (_devices != null)
            {
                return _devices;
            }

            // A missing file counts as an empty registry and is cached like a loaded one; save
            // writes the file for the first time.
            if (!File.Exists(_path))
            {
                return _devices = new List<Device>();
            }

            using (var stream = File.OpenRead(_path))
            {
                return _devices = (List<Device>) Serializer.Deserialize(stream);
            }
        }

        private void save(List<Device> devices)
        {
            // Creates the folder on the first save, when it may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            // File.Create truncates any existing file, so the whole list is written each time.
            using (var stream = File.Create(_path))
            {
                Serializer.Serialize(stream, devices);
            }
        }
    }
}
