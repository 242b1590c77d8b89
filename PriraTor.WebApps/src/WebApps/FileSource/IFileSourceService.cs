using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace PriraTor.WebApps.FileSource
{
    /// <summary>
    /// Reads and writes the files and containers of a file source.
    /// </summary>
    public interface IFileSourceService
    {
        /// <summary>
        /// The root container of the source; it need not exist yet.
        /// </summary>
        IContainer ResolveStructure(IFileSource source);

        /// <summary>
        /// The containers and files directly inside the container, leaving out files whose extension
        /// (without the dot, any case) is among the excluded ones; null excludes nothing.
        /// </summary>
        IEnumerable<IFileSourceEntity> GetContainerChildren(IContainer container, string[] excludedExtensions);

        /// <summary>
        /// Creates the container itself.
        /// </summary>
        IContainer CreateContainer(IContainer container);

        /// <summary>
        /// Creates a container of that name inside the parent.
        /// </summary>
        IContainer CreateContainer(IContainer parent, string name);

        IFileCreationHandle CreateFile(IContainer container, string name);

        Task ReadFile(IFile file, Stream output);
    }
}
