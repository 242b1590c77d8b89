using System.IO;
using System.Threading.Tasks;
using PriraTor.WebApps.Capture.Devices;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.Capture
{
    public partial interface ICaptureFacade
    {
        /// <summary>
        /// Stores the stream as a new file captured by the device and charges it to the current
        /// pool.
        /// </summary>
        Task<FileId> Capture(DeviceId device, string name, Stream stream, string user, IMetadataCollection metadata);
    }
}
