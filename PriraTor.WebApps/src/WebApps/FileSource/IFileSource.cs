namespace PriraTor.WebApps.FileSource
{
    /// <summary>
    /// A place files come from or go to, such as a directory; an <see cref="IFileSourceService"/>
    /// for it reads its structure.
    /// </summary>
    public interface IFileSource
    {
    }
}
