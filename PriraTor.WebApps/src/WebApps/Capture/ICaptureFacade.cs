using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Capture.Devices;
using PriraTor.WebApps.Licensing;

namespace PriraTor.WebApps.Capture
{
    /// <summary>
    /// Capture by registered devices, charged to the throughput pools that the licence grants.
    /// Capture itself is declared in ICaptureFacade.Metadata.cs.
    /// </summary>
    public partial interface ICaptureFacade
    {
        /// <summary>
        /// Creates or updates the pool that this licence grants.
        /// </summary>
        Task UpdatePools(License license, CancellationToken ct);

        /// <summary>
        /// True when the device is registered and the current licence has a pool with quota left.
        /// </summary>
        Task<bool> CanCapture(DeviceId device);
    }
}
