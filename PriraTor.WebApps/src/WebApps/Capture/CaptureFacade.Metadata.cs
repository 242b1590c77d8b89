/*
 * Captures a file from a device. It first checks that the device is known and that the current
 * pool still has quota. If so, it stores the stream as a new file with its metadata, charges the
 * capture to the pool, and returns the new file id.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NodaTime;
using PriraTor.WebApps.Capture.Devices;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.Capture
{
    public partial class CaptureFacade
    {
        public async Task<FileId> Capture(DeviceId device, string name, Stream stream, string user, IMetadataCollection metadata)
        {
            // The pool is looked up only when the device exists; an unknown device leaves it null,
            // which the next check rejects.
            var pool = await _devices.Get(device) == null ? null : await currentPool(CancellationToken.None);
            // Capture stops once the amount consumed reaches the quota: with a quota of 100, a
            // consumed count of 100 is already refused.
            if (pool == null || pool.Usage.Consumed >= pool.Usage.Quota)
            {
                throw new InvalidOperationException("Capture device throughput, or device limit exceeded");
            }

            var file = await _filesystem.Create(stream, name, metadata);
            // The charge is recorded after the file exists, stamped with the current instant from
            // the NodaTime system clock.
            await _repository.Charge(pool.Id, device, file, name, user, SystemClock.Instance.GetCurrentInstant(), CancellationToken.None);
            _logger.Debug("Device {deviceId} captured {name} as file {fileId} for {user}", device, name, file, user);
            return file;
        }
    }
}
