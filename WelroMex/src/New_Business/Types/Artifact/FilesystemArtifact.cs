using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.New_Business.Types.Artifact
{
    /// <summary>
    /// Represents a generic <see cref="IFileArtifact"/> backed by a filesystem <see cref="FileInfo"/>.
    /// </summary>
    internal class FilesystemArtifact : IFileArtifact
    {
        private readonly FileInfo _file;
        
        public FilesystemArtifact(FileInfo file)
        {
            _file = file;
        }

        /// <summary>
        /// The target stream is left open for the caller to manage.
        /// </summary>
        public async Task WriteTo(Stream stream, CancellationToken ct)
        {
            // Each call opens the file again and closes it once the copy has finished.
            using (var fs = _file.OpenRead())
            {
                // Copies in 4096-byte chunks. Cancellation stops the copy, and the stream may then
                // be left partly written.
                await fs.CopyToAsync(stream, 4096, ct);
            }
        }

        /// <inheritdoc />
        public string Name => _file.Name;

        /// <inheritdoc />
        public string Id => Name;
    }
}
