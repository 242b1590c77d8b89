/*
 * Exposes an artefact index row together with its content on disk. The name and type come from the
 * row, while the length and the reading go to the content path that StoredFile derives from the
 * file and artefact ids.
 */
using System.IO;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.FileManagement.Infrastructure.EF;

namespace PriraTor.WebApps.FileManagement
{
    internal class StoredArtefact : IArtefact, IArtefactInfo
    {
        private readonly ArtefactRecord _record;
        private readonly string _path;

        public StoredArtefact(ArtefactRecord record, string path)
        {
            _record = record;
            _path = path;
        }

        public IArtefactInfo Info => this;

        public string Id => _record.Id.ToString("D");

        public string Name => _record.Name;

        public string Type => _record.Type;

        public long Length => StoredContent.Length(_path);

        public Stream Open() => StoredContent.OpenRead(_path);
    }
}
