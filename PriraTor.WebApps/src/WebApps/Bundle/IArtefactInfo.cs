namespace PriraTor.WebApps.Bundle
{
    /// <summary>
    /// Describes a file generated from a bundle's subject, such as a preview or a thumbnail;
    /// <see cref="Type"/> is a uri (see SDK.FileManagement.Bundle.FileManagementTds.Constants.ArtefactTypes).
    /// </summary>
    public interface IArtefactInfo
    {
        string Id { get; }

        string Name { get; }

        string Type { get; }

        long Length { get; }
    }
}
