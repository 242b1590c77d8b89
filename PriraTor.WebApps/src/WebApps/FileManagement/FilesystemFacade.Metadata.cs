/*
 * Creates a stored file from a stream and metadata, and copies a bundle's metadata and history
 * onto an imported file.
 */
using System.IO;
using System.Threading.Tasks;
using PriraTor.WebApps.FileManagement.Bundle.Archive;
using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.FileManagement
{
    public partial class FilesystemFacade
    {
        public async Task<FileId> Create(Stream stream, string name, IMetadataCollection metadata)
        {
            var file = _repository.Create();
            await file.Subject.Create(name);
            await file.Subject.Add(stream);
            file.Metadata = metadata;

            await _repository.Commit();
            _logger.Debug("Created file {fileId} for {name}", file.Id, name);
            return (FileId) file.Id;
        }

        partial void importMetadata(StoredFile file, ArchiveBundle bundle)
        {
            // Metadata is replaced, and is null when the bundle had no metadata.xml; history is
            // appended, and stays unchanged when the bundle had none.
            file.Metadata = bundle.Metadata;
            file.AddHistory(bundle.History);
        }
    }
}
