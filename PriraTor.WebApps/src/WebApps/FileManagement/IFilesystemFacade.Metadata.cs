using System.IO;
using System.Threading.Tasks;
using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.FileManagement
{
    public partial interface IFilesystemFacade
    {
        /// <summary>
        /// Stores the stream as the subject of a new file with that name and metadata.
        /// </summary>
        Task<FileId> Create(Stream stream, string name, IMetadataCollection metadata);
    }
}
