/*
 * Wraps a FileInfo as a file source file whose id is its full path. Length and Size are both read
 * from the file on disk, and image extensions get a thumbnail made on demand.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace PriraTor.WebApps.FileSource.Directory
{
    /// <summary>
    /// A file on disk; its full path is its id.
    /// </summary>
    public class DirectoryFile : IFile
    {
        private const int ThumbnailEdge = 128;

        private static readonly string[] ImageExtensions = { ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".tif", ".tiff" };

        public DirectoryFile(FileInfo file)
        {
            File = file;
        }

        public FileInfo File { get; }

        public string Id => File.FullName;

        public string Name => File.Name;

        public long Length => File.Length;

        public long Size => File.Length;

        public DateTime Created => File.CreationTime;

        /// <summary>
        /// Images are scaled to fit 128 pixels, keeping their proportions; other files have none.
        /// </summary>
        public Image GetThumbnail()
        {
            // Only the extension is checked, compared in lower case; the content is not inspected
            // before it is decoded.
            if (!ImageExtensions.Contains(File.Extension.ToLowerInvariant()))
            {
                return null;
            }

            using (var stream = File.OpenRead())
            using (var image = Image.FromStream(stream))
            {
                // The longer side is scaled to 128 pixels and the shorter side is kept in
                // proportion. Because the scale is capped at 1, smaller images keep their size:
                // 1024×512 gives a scale of 0.125 and a 128×64 thumbnail, while 100×40 stays
                // 100×40.
                var scale = Math.Min(1d, (double) ThumbnailEdge / Math.Max(image.Width, image.Height));
                var width = Math.Max(1, (int) (image.Width * scale));
                // Truncation could reach zero for very thin images, so each side is at least 1
                // pixel: 4000×10 gives 128×1.
                var height = Math.Max(1, (int) (image.Height * scale));
                return new Bitmap(image, width, height);
            }
        }

        public override string ToString() => File.FullName;
    }
}
