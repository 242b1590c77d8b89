namespace PriraTor.WebApps.Bundle
{
    /// <summary>
    /// Tells a bundle import where to read the bundle from; each format has its own configuration.
    /// </summary>
    public interface IBundleImportConfiguration
    {
    }
}
