using System.IO;
using System.IO.Compression;

namespace PriraTor.Abstractions.Archive
{
    public interface IArchiveProxyFactory
    {
        /// <summary>
        /// The returned archive must be disposed; that writes pending changes but leaves the stream open.
        /// </summary>
        IArchiveProxy Open(Stream stream, ZipArchiveMode mode);
    }
}
