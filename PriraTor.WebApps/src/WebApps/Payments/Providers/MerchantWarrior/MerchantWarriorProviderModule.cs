/*
 * Registers a single Merchant Warrior provider object, created together with the module.
 */
using PriraTor.WebApps.Payments.Modules;

namespace PriraTor.WebApps.Payments.Providers.MerchantWarrior
{
    public class MerchantWarriorProviderModule : IProviderModule
    {
        public IProvider Provider { get; } = new MerchantWarriorProvider();
    }
}
