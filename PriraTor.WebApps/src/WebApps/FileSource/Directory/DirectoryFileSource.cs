namespace PriraTor.WebApps.FileSource.Directory
{
    /// <summary>
    /// A folder on disk as a file source; its sub-folders are containers.
    /// </summary>
    public class DirectoryFileSource : IFileSource
    {
        public DirectoryFileSource(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
