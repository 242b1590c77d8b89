namespace PriraTor.WebApps.FileSource
{
    /// <summary>
    /// A file or a container within a file source.
    /// </summary>
    public interface IFileSourceEntity
    {
        string Id { get; }

        string Name { get; }
    }
}
