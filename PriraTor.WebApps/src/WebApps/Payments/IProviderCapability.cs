using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Payments.Charge;

namespace PriraTor.WebApps.Payments
{
    /// <summary>
    /// Something a provider can do for a form page, such as taking a card payment.
    /// </summary>
    public interface IProviderCapability
    {
        string Id { get; }

        string Name { get; }

        string Description { get; }

        bool CanCharge { get; }

        /// <summary>
        /// The settings a form page using this capability is configured with.
        /// </summary>
        IEnumerable<ProviderSetting> GetCapabilitySettings();

        /// <summary>
        /// Asks the provider for the charge; only called when CanCharge is true.
        /// </summary>
        Task<ChargeResponse> Charge(ChargeContext context, CancellationToken cancellationToken);
    }
}
