using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.FileManagement.Infrastructure.EF;

namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// A file of the storage over its index row. Its metadata and history are kept in
    /// StoredFile.Metadata.cs.
    /// </summary>
    internal partial class StoredFile : IFile, IBundleInfo
    {
        private readonly FileRecord _record;
        private readonly FileStorageLocation _location;
        private readonly FileDetailInclusions _inclusions;

        public StoredFile(FileRecord record, FileStorageLocation location, FileDetailInclusions inclusions)
        {
            _record = record;
            _location = location;
            _inclusions = inclusions;
            Subject = new StoredSubject(record, location.Subject(record.Id));
            readIndex();
        }

        public Guid Id => _record.Id;

        string IBundleInfo.Id => _record.Id.ToString("D");

        public IBundleInfo Info => this;

        public ISubjectFile Subject { get; }

        public IEnumerable<IAttachment> Attachments => _record.Attachments
            .Select(a => new StoredAttachment(a.Id.ToString("D"), () => a.Name, _location.Attachment(Id, a.Id)))
            .ToList();

        public IEnumerable<IArtefact> Artefacts => _record.Artefacts
            .Select(a => new StoredArtefact(a, _location.Artefact(Id, a.Id)))
            .ToList();

        /// <summary>
        /// Stores the content as an artefact of this file and names it in the index.
        /// </summary>
        public async Task<IArtefact> AddArtefact(string name, string type, Stream content)
        {
            var record = new ArtefactRecord { Id = Guid.NewGuid(), FileId = Id, Name = name, Type = type };
            await StoredContent.Write(_location.Artefact(Id, record.Id), content);
            _record.Artefacts.Add(record);
            return new StoredArtefact(record, _location.Artefact(Id, record.Id));
        }

        /// <summary>
        /// Stores the content as an attachment of this file and names it in the index.
        /// </summary>
        public async Task<IAttachment> AddAttachment(string name, Stream content)
        {
            var record = new AttachmentRecord { Id = Guid.NewGuid(), FileId = Id, Name = name };
            await StoredContent.Write(_location.Attachment(Id, record.Id), content);
            _record.Attachments.Add(record);
            return new StoredAttachment(record.Id.ToString("D"), () => record.Name, _location.Attachment(Id, record.Id));
        }

        /// <summary>
        /// Brings the index row up to date with the parts of the file that were loaded, before it is saved.
        /// </summary>
        internal void WriteIndex() => writeIndex();

        partial void readIndex();

        partial void writeIndex();
    }
}
