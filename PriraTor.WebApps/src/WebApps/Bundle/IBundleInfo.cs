/*
 * Identifies a bundle by its string id.
 */
namespace PriraTor.WebApps.Bundle
{
    public interface IBundleInfo
    {
        string Id { get; }
    }
}
