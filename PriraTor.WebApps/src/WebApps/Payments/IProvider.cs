using System.Collections.Generic;

namespace PriraTor.WebApps.Payments
{
    /// <summary>
    /// A kind of payment provider that instances can be created from.
    /// </summary>
    public interface IProvider
    {
        string Id { get; }

        string Name { get; }

        string Description { get; }

        string Website { get; }

        IEnumerable<IProviderCapability> Capabilities { get; }

        /// <summary>
        /// The settings an instance of this provider is configured with.
        /// </summary>
        ProviderSetting[] GetConnectionSettings();
    }
}
