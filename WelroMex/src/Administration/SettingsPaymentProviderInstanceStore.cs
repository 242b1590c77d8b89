/*
 * Exposes the payment provider instances of the cached site settings as a live list. Callers edit
 * that list in place, and Save writes the whole settings file through SettingsManager.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Payments;

namespace WelroMex.Administration
{
    /// <summary>
    /// Keeps the payment provider instances in the site's settings.
    /// </summary>
    public class SettingsPaymentProviderInstanceStore : IPaymentProviderInstanceStore
    {
        private readonly SettingsManager _settingsManager;

        public SettingsPaymentProviderInstanceStore(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        public IList<PaymentProviderInstance> Instances => _settingsManager.Cached.PaymentProviderInstances;

        public Task Save() => _settingsManager.Save();
    }
}
