using System.IO;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Bundle
{
    /// <summary>
    /// The main file of a bundle. It keeps its name when its content is removed, so
    /// <see cref="Exists"/> tells whether there is content.
    /// </summary>
    public interface ISubjectFile
    {
        string Name { get; }

        bool Exists { get; }

        /// <summary>
        /// The content as an attachment, so its length can be read from its info.
        /// </summary>
        IAttachment File { get; }

        /// <summary>
        /// A new read/write stream over the content; the caller disposes it.
        /// </summary>
        Stream Open();

        /// <summary>
        /// Names the subject and gives it empty content; existing content is replaced only when
        /// <paramref name="overwrite"/> is set, otherwise an IOException is thrown.
        /// </summary>
        Task Create(string name, bool overwrite = false);

        /// <summary>
        /// Writes the stream as the content under the current name.
        /// </summary>
        Task Add(Stream stream);

        /// <summary>
        /// Deletes the content; the name stays.
        /// </summary>
        Task Remove();
    }
}
