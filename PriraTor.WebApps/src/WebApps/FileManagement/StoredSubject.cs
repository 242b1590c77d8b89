/*
 * Binds a file's subject to its index row and a content path: the name lives in the row's
 * SubjectName and the bytes at the path. File wraps the same path as an attachment whose name is
 * read from the row on each access, so it sees a name set later through Create.
 */
using System.IO;
using System.Threading.Tasks;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.FileManagement.Infrastructure.EF;

namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// The subject of a stored file: its name is kept in the index, its content in the storage folder.
    /// </summary>
    internal class StoredSubject : ISubjectFile
    {
        private readonly FileRecord _record;
        private readonly string _path;

        public StoredSubject(FileRecord record, string path)
        {
            _record = record;
            _path = path;
            File = new StoredAttachment(record.Id.ToString("D"), () => _record.SubjectName, path);
        }

        public string Name => _record.SubjectName;

        public bool Exists => System.IO.File.Exists(_path);

        public IAttachment File { get; }

        public Stream Open() => StoredContent.OpenWrite(_path);

        public Task Create(string name, bool overwrite = false)
        {
            // Without overwrite, creating a subject over existing content throws. With overwrite,
            // the name is replaced and the content is emptied by writing an empty stream.
            if (Exists && !overwrite)
            {
                throw new IOException($"File {_record.Id} already has a subject");
            }

            _record.SubjectName = name;
            return StoredContent.Write(_path, Stream.Null);
        }

        public Task Add(Stream stream) => StoredContent.Write(_path, stream);

        public Task Remove()
        {
            System.IO.File.Delete(_path);
            return Task.CompletedTask;
        }
    }
}
