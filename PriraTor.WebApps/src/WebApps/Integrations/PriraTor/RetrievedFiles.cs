using System.Collections.Generic;
using System.IO.Abstractions;

namespace PriraTor.WebApps.Integrations.PriraTor
{
    /// <summary>
    /// Local copies of files fetched from a PriraTor server; each file's metadata is beside it
    /// under the same name with the xml extension. Empty when nothing was found.
    /// </summary>
    public class RetrievedFiles
    {
        public RetrievedFiles(IEnumerable<IFileInfo> files)
        {
            Files = files;
        }

        public IEnumerable<IFileInfo> Files { get; }
    }
}
