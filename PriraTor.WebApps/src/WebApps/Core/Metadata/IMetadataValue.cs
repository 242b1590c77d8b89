/*
 * A single metadata value paired with the id it belongs to.
 */
namespace PriraTor.WebApps.Core.Metadata
{
    public interface IMetadataValue
    {
        string Id { get; }

        string Value { get; }
    }
}
