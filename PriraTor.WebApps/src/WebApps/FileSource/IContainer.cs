namespace PriraTor.WebApps.FileSource
{
    /// <summary>
    /// An entity that holds other entities, such as a folder.
    /// </summary>
    public interface IContainer : IFileSourceEntity
    {
        bool Exists { get; }
    }
}
