namespace PriraTor.WebApps.Files
{
    /// <summary>
    /// Decides where temporary content is kept (memory, disk, ...).
    /// </summary>
    public interface ITemporaryFileStrategy
    {
        ITemporaryFileHandle CreateHandle();
    }
}
