/*
 * Wraps one archive entry, by path, for both attachments and artefacts. The entry is looked up
 * again on every call, so Length, Open and OverwriteFrom see the archive as it is at that moment.
 */
using System.IO;
using System.Threading.Tasks;
using PriraTor.Abstractions.Archive;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.Files;

namespace PriraTor.WebApps.FileManagement.Bundle.Archive
{
    /// <summary>
    /// An entry of a bundle archive as an attachment or an artefact.
    /// </summary>
    internal class ArchiveEntryFile : IAttachment, IAttachmentInfo, IArtefact, IArtefactInfo
    {
        private readonly IArchiveProxy _archive;
        private readonly string _path;

        public ArchiveEntryFile(IArchiveProxy archive, string path, string id, string name, string type = null)
        {
            _archive = archive;
            _path = path;
            Id = id;
            Name = name;
            Type = type;
        }

        IAttachmentInfo IAttachment.Info => this;

        IArtefactInfo IArtefact.Info => this;

        public string Id { get; }

        public string Name { get; }

        public string Type { get; }

        /// <summary>
        /// A missing entry gives a length of 0, while Open throws FileNotFoundException for it.
        /// </summary>
        public long Length => _archive.GetEntry(_path)?.Length ?? 0;

        public Stream Open() => _archive.GetEntry(_path)?.Open() ?? throw new FileNotFoundException("No entry in the bundle", _path);

        public async Task OverwriteFrom(Stream stream)
        {
            // The old entry is deleted before the new one is created, so the path ends up with a
            // single entry.
            _archive.GetEntry(_path)?.Delete();
            using (var output = _archive.CreateEntry(_path).Open())
            {
                await stream.CopyToAsync(output);
            }
        }
    }
}
