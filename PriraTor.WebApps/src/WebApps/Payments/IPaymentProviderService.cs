using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PriraTor.WebApps.Payments.Charge;
using PriraTor.WebApps.Payments.Transactions;
using InstanceProviderSetting = PriraTor.WebApps.Administration.Payments.ProviderSetting;

namespace PriraTor.WebApps.Payments
{
    public interface IPaymentProviderService
    {
        Task<IEnumerable<IProvider>> GetProviders();

        /// <summary>
        /// The provider with the id, or null when there is none.
        /// </summary>
        Task<IProvider> GetProvider(string providerId);

        /// <summary>
        /// The connection settings template of the provider, or null when there is no such provider.
        /// </summary>
        Task<ProviderSetting[]> GetConnectionSettings(string providerId);

        /// <summary>
        /// What a form's payment field needs in the browser for the capability of the instance: the
        /// instance's and the page's settings, leaving out every secret.
        /// </summary>
        JObject GetFieldConfiguration(Guid instanceId, string capabilityId, InstanceProviderSetting[] settings);

        /// <summary>
        /// Charges through the capability of the instance and stores the transaction, whatever the
        /// provider answered.
        /// </summary>
        Task<Transaction> Charge(ChargeRequest request, CancellationToken cancellationToken = default);
    }
}
