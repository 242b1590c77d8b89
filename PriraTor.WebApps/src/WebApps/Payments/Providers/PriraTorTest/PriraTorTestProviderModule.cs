/*
 * Registers a single test provider object, created together with the module.
 */
using PriraTor.WebApps.Payments.Modules;

namespace PriraTor.WebApps.Payments.Providers.PriraTorTest
{
    public class PriraTorTestProviderModule : IProviderModule
    {
        public IProvider Provider { get; } = new PriraTorTestProvider();
    }
}
