using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// Copies the content of stored files to a stream.
    /// </summary>
    public interface IFileStorageService
    {
        Task ReadSubject(Guid fileId, Stream output, CancellationToken cancellationToken);

        Task ReadAttachment(Guid fileId, Guid attachmentId, Stream output, CancellationToken cancellationToken);

        Task ReadArtefact(Guid fileId, Guid artefactId, Stream output, CancellationToken cancellationToken);
    }
}
