using System.Collections.Generic;
using PriraTor.WebApps.Payments.Settings;

namespace PriraTor.WebApps.Payments.Providers.PriraTorTest
{
    /// <summary>
    /// A provider for trying the payment flow without a payment gateway: it takes no money and declines
    /// every charge. Only a test's own call (<see cref="ApprovesCharges"/>) makes it approve; no setting does.
    /// </summary>
    public class PriraTorTestProvider : IProvider
    {
        /// <summary>
        /// Set by tests alone, in the site's process.
        /// </summary>
        public static bool ApprovesCharges { get; set; }

        public string Id => "prirator-test";

        public string Name => "Test provider";

        public string Description => "Declines every charge without taking any money, for trying forms with payments";

        public string Website => null;

        public IEnumerable<IProviderCapability> Capabilities { get; } = new IProviderCapability[]
        {
            new PriraTorTestChargeCapability()
        };

        public ProviderSetting[] GetConnectionSettings() => new ProviderSetting[0];
    }
}
