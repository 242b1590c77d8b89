namespace PriraTor.WebApps.Files
{
    /// <summary>
    /// Describes a file attached to a bundle.
    /// </summary>
    public interface IAttachmentInfo
    {
        string Id { get; }

        string Name { get; }

        long Length { get; }
    }
}
