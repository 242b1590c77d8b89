/*
 * Implements the message store in a System.IO.Abstractions directory, doing all file access
 * through that directory's FileSystem. Each id maps to one file named with the id in "N" form (32
 * hex digits, no hyphens) plus ".eml". Save writes that file, Open returns a read stream the
 * caller must dispose, and Delete removes it.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.WebApps.SMTP.Storage
{
    /// <summary>
    /// Keeps each message as "{id}.eml" in one folder, created on the first save.
    /// </summary>
    public class FilesystemMessageStore : IMessageStore
    {
        private readonly DirectoryInfoBase _directory;

        public FilesystemMessageStore(DirectoryInfoBase directory)
        {
            _directory = directory;
        }

        public async Task Save(Guid messageId, Stream content, CancellationToken cancellationToken)
        {
            // Creating the directory on every save does nothing when it already exists.
            _directory.Create();
            // File.Create overwrites an earlier file for the same id.
            using (var file = _directory.FileSystem.File.Create(path(messageId)))
            {
                // 81920 bytes is the usual CopyToAsync buffer. Copying starts at the stream's
                // current position.
                await content.CopyToAsync(file, 81920, cancellationToken);
            }
        }

        public Task<Stream> Open(Guid messageId, CancellationToken cancellationToken)
        {
            // The open happens synchronously, so a missing file throws from this call itself and
            // not from the returned task.
            return Task.FromResult(_directory.FileSystem.File.OpenRead(path(messageId)));
        }

        public Task Delete(Guid messageId, CancellationToken cancellationToken)
        {
            _directory.FileSystem.File.Delete(path(messageId));
            return Task.CompletedTask;
        }

        private string path(Guid messageId)
        {
            return _directory.FileSystem.Path.Combine(_directory.FullName, messageId.ToString("N") + ".eml");
        }
    }
}
