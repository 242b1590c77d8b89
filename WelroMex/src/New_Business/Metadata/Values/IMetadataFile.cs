/*
 * Identifies a metadata file by its id and name.
 */
namespace WelroMex.New_Business.Metadata.Values
{
    public interface IMetadataFile
    {
        string Id { get; }

        string Name { get; }
    }
}
