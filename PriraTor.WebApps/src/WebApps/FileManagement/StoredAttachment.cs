using System;
using System.IO;
using System.Threading.Tasks;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.Files;

namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// A stored piece of content named in the index: an attachment, or the content of a subject.
    /// </summary>
    internal class StoredAttachment : IAttachment, IAttachmentInfo
    {
        private readonly string _path;
        private readonly Func<string> _name;

        public StoredAttachment(string id, Func<string> name, string path)
        {
            Id = id;
            _name = name;
            _path = path;
        }

        public IAttachmentInfo Info => this;

        public string Id { get; }

        public string Name => _name();

        public long Length => StoredContent.Length(_path);

        public Stream Open() => StoredContent.OpenRead(_path);

        public Task OverwriteFrom(Stream stream) => StoredContent.Write(_path, stream);
    }
}
