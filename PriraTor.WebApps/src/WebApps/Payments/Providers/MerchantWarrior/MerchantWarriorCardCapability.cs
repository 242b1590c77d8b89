/*
 * The Merchant Warrior card capability offers three optional text settings for a form page. It
 * answers every charge with a decline and logs a warning that names the instance's environment
 * setting.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Payments.Charge;
using PriraTor.WebApps.Payments.Settings;
using Serilog;

namespace PriraTor.WebApps.Payments.Providers.MerchantWarrior
{
    /// <summary>
    /// Stands in for the Merchant Warrior card gateway, which cannot be had here: every charge is
    /// answered as declined, so nothing is ever paid through it.
    /// </summary>
    public class MerchantWarriorCardCapability : IProviderCapability
    {
        private readonly ILogger _logger = Log.ForContext<MerchantWarriorCardCapability>();

        /// <summary>
        /// PaymentProviderService matches this against the request's CapabilityId, so requests
        /// naming "card" stop finding this capability if it changes.
        /// </summary>
        public string Id => "card";

        public string Name => "Card payment";

        public string Description => "Takes a card payment from the person filling in the form";

        /// <summary>
        /// True, so PaymentProviderService lets charges reach Charge below, where they are
        /// declined.
        /// </summary>
        public bool CanCharge => true;

        /// <summary>
        /// Returns a new array on each call. None of these settings is Required or secret, so
        /// publicValues shows all three.
        /// </summary>
        public IEnumerable<ProviderSetting> GetCapabilitySettings() => new ProviderSetting[]
        {
            new TextProviderSetting
            {
                Id = "customerName", Name = "Customer name", Description = "Name of the card holder; may use the form's fields"
            },
            new TextProviderSetting
            {
                Id = "customerEmail", Name = "Customer email", Description = "Email address of the card holder; may use the form's fields"
            },
            new TextProviderSetting
            {
                Id = "productName", Name = "Product name", Description = "What the payment is for"
            }
        };

        public Task<ChargeResponse> Charge(ChargeContext context, CancellationToken cancellationToken)
        {
            // Only the environment connection setting is read, and only for the log; the other
            // connection and capability settings go unused.
            _logger.Warning("Merchant Warrior gateway ({environment}) is not available; declining the charge",
                ChargeContext.Value(context.ConnectionSettings, "environment"));
            return Task.FromResult(ChargeResponse.Declined("The Merchant Warrior gateway is not available"));
        }
    }
}
