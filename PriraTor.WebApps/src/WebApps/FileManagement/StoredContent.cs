/*
 * Holds the disk operations behind stored subjects, attachments and artefacts, each addressed by a
 * full path. Both write paths create the parent folder first, so content can be stored before any
 * folder for its file exists.
 */
using System.IO;
using System.Threading.Tasks;

namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// File operations on one piece of stored content.
    /// </summary>
    internal static class StoredContent
    {
        public static long Length(string path)
        {
            var info = new FileInfo(path);
            // A missing content file reads as length 0 instead of throwing.
            return info.Exists ? info.Length : 0;
        }

        public static Stream OpenRead(string path) =>
            new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true);

        public static Stream OpenWrite(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read, 4096, true);
        }

        public static async Task Write(string path, Stream input)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // FileMode.Create truncates any existing content, so Write replaces it completely; the
            // input is copied from its current position onward.
            using (var output = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
            {
                await input.CopyToAsync(output);
            }
        }

        public static async Task CopyTo(string path, Stream output, System.Threading.CancellationToken cancellationToken)
        {
            using (var input = OpenRead(path))
            {
                await input.CopyToAsync(output, 81920, cancellationToken);
            }
        }
    }
}
