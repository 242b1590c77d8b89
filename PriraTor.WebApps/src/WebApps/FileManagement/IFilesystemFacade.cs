using System.IO;
using System.Threading.Tasks;

namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// Puts new files into the file storage. Create is declared in IFilesystemFacade.Metadata.cs.
    /// </summary>
    public partial interface IFilesystemFacade
    {
        /// <summary>
        /// Stores the bundle archive (.ewb) in the stream as a new file: its subject, attachments,
        /// artefacts, metadata and history.
        /// </summary>
        Task<FileId> ImportBundle(Stream stream);
    }
}
