using System.IO;

namespace PriraTor.Abstractions.Archive
{
    /// <summary>
    /// An entry of an archive.
    /// </summary>
    public interface IArchiveEntryProxy
    {
        string FullName { get; }

        string Name { get; }

        long Length { get; }

        /// <summary>
        /// The caller disposes the stream.
        /// </summary>
        Stream Open();

        void Delete();
    }
}
