namespace PriraTor.WebApps.Files
{
    /// <summary>
    /// A named file of known length.
    /// </summary>
    public interface IFile
    {
        string Id { get; }

        string Name { get; }

        long Length { get; }
    }
}
