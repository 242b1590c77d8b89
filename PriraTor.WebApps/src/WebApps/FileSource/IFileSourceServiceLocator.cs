namespace PriraTor.WebApps.FileSource
{
    /// <summary>
    /// Finds the service that handles a kind of file source.
    /// </summary>
    public interface IFileSourceServiceLocator
    {
        IFileSourceService For<TSource>(TSource source) where TSource : IFileSource;
    }
}
