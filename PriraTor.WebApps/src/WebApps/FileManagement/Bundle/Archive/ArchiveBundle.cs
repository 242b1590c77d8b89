using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PriraTor.Abstractions.Archive;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.FileManagement.Bundle.Archive.Index;

namespace PriraTor.WebApps.FileManagement.Bundle.Archive
{
    /// <summary>
    /// A bundle kept in a zip archive (.ewb): info.xml, metadata.xml, history.xml, the subject
    /// under subject/, attachments as attachments/{id}/{name} and artefacts named in
    /// artefacts/index.xml. The stream stays open when the bundle is disposed. Metadata and
    /// history are read in ArchiveBundle.Metadata.cs.
    /// </summary>
    public partial class ArchiveBundle : IBundle, IDisposable
    {
        public const string InfoEntry = "info.xml";
        public const string AttachmentFolder = "attachments/";

        private readonly IArchiveProxy _archive;

        public ArchiveBundle(Stream stream, bool writable, IArchiveProxyFactory archiveFactory,
            XmlBundleInfoReader infoReader, ArchiveArtefactCollection.Factory artefactsFactory)
        {
            _archive = archiveFactory.Open(stream, writable ? ZipArchiveMode.Update : ZipArchiveMode.Read);

            var info = _archive.GetEntry(InfoEntry);
            if (info != null)
            {
                using (var infoStream = info.Open())
                {
                    Info = infoReader.Read(infoStream);
                }
            }
            else
            {
                Info = new BundleInfo();
            }

            Subject = new ArchiveSubject(_archive);
            Artefacts = artefactsFactory(_archive);
            readMetadata();
        }

        /// <summary>
        /// Reads the bundle in the stream, for writing too when <paramref name="writable"/> is set.
        /// </summary>
        public static ArchiveBundle Open(Stream stream, bool writable)
        {
            var artefactIndexReader = new XmlArtefactIndexReader();
            return new ArchiveBundle(stream, writable, new ArchiveProxyFactory(), new XmlBundleInfoReader(),
                archive => new ArchiveArtefactCollection(archive, artefactIndexReader));
        }

        public IBundleInfo Info { get; }

        public ISubjectFile Subject { get; }

        public IEnumerable<IAttachment> Attachments => _archive.Entries
            .Where(e => e.FullName.StartsWith(AttachmentFolder) && e.Name != "")
            .Select(e => (IAttachment) new ArchiveEntryFile(_archive, e.FullName,
                e.FullName.Substring(AttachmentFolder.Length).Split('/')[0], e.Name))
            .ToList();

        public IEnumerable<IArtefact> Artefacts { get; }

        public void Dispose()
        {
            _archive.Dispose();
        }

        partial void readMetadata();
    }
}
