/*
 * Imports a bundle archive as a new stored file. The archive is opened read-only and a file is
 * created in the repository. Subject, attachments and artefacts are then copied in, importMetadata
 * adds metadata and history, and one Commit writes the index. The new id is returned as a FileId.
 */
using System.IO;
using System.Threading.Tasks;
using PriraTor.WebApps.FileManagement.Bundle.Archive;
using Serilog;

namespace PriraTor.WebApps.FileManagement
{
    public partial class FilesystemFacade : IFilesystemFacade
    {
        private readonly IFileStorageRepository _repository;
        private readonly ILogger _logger = Log.ForContext<FilesystemFacade>();

        public FilesystemFacade(IFileStorageRepository repository)
        {
            _repository = repository;
        }

        public async Task<FileId> ImportBundle(Stream stream)
        {
            // The bundle is disposed only after the commit, so every entry is read before the
            // archive closes.
            using (var bundle = ArchiveBundle.Open(stream, false))
            {
                // Cast to StoredFile because AddAttachment, AddArtefact and importMetadata need
                // it.
                var file = (StoredFile) _repository.Create();

                // A bundle without a subject entry gives a file without a subject.
                if (bundle.Subject.Exists)
                {
                    await file.Subject.Create(bundle.Subject.Name);
                    using (var subject = bundle.Subject.File.Open())
                    {
                        await file.Subject.Add(subject);
                    }
                }

                foreach (var attachment in bundle.Attachments)
                {
                    // Each entry stream is closed before the next one is opened.
                    using (var content = attachment.Open())
                    {
                        await file.AddAttachment(attachment.Info.Name, content);
                    }
                }

                foreach (var artefact in bundle.Artefacts)
                {
                    using (var content = artefact.Open())
                    {
                        await file.AddArtefact(artefact.Info.Name, artefact.Info.Type, content);
                    }
                }

                importMetadata(file, bundle);

                // An exception thrown before this point leaves the new file's index unwritten.
                await _repository.Commit();
                _logger.Debug("Imported bundle {bundleId} as file {fileId}", bundle.Info.Id, file.Id);
                return (FileId) file.Id;
            }
        }

        partial void importMetadata(StoredFile file, ArchiveBundle bundle);
    }
}
