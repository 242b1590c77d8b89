using System;
using System.Drawing;

namespace PriraTor.WebApps.FileSource
{
    /// <summary>
    /// A file within a file source.
    /// </summary>
    public interface IFile : Files.IFile, IFileSourceEntity
    {
        new string Id { get; }

        new string Name { get; }

        long Size { get; }

        DateTime Created { get; }

        /// <summary>
        /// A small preview image of the file, or null when the file is no image. The caller disposes it.
        /// </summary>
        Image GetThumbnail();
    }
}
