/*
 * Wraps a DirectoryInfo as a file source container whose id is the folder's full path.
 */
using System.IO;

namespace PriraTor.WebApps.FileSource.Directory
{
    /// <summary>
    /// A folder on disk; its full path is its id.
    /// </summary>
    public class DirectoryContainer : IContainer
    {
        public DirectoryContainer(DirectoryInfo directory)
        {
            Directory = directory;
        }

        public DirectoryInfo Directory { get; }

        public string Id => Directory.FullName;

        public string Name => Directory.Name;

        public bool Exists
        {
            get
            {
                // DirectoryInfo caches its state, so it is refreshed first; otherwise Exists would
                // report how the folder stood when it was first queried.
                Directory.Refresh();
                return Directory.Exists;
            }
        }

        public override string ToString() => Directory.FullName;
    }
}
