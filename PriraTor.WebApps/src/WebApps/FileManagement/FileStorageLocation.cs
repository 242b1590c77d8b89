using System;
using System.IO;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;

namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// Where the content of stored files lies: one folder per file id, holding the subject, and
    /// the attachments and artefacts by their ids.
    /// </summary>
    public class FileStorageLocation
    {
        public const string DefaultRoot = "~/App_Data/_internal/files";

        public FileStorageLocation(IPathResolverHelper pathResolver)
            : this(pathResolver.Resolve(DefaultRoot))
        {
        }

        public FileStorageLocation(string root)
        {
            Root = root;
        }

        public string Root { get; }

        public string Subject(Guid fileId) => Path.Combine(folder(fileId), "subject");

        public string Attachment(Guid fileId, Guid attachmentId) => Path.Combine(folder(fileId), "attachments", attachmentId.ToString("D"));

        public string Artefact(Guid fileId, Guid artefactId) => Path.Combine(folder(fileId), "artefacts", artefactId.ToString("D"));

        private string folder(Guid fileId) => Path.Combine(Root, fileId.ToString("D"));
    }
}
