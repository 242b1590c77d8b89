/*
 * The test provider's charge capability takes no settings and answers each charge from the static
 * ApprovesCharges flag. It either declines with response code 1, or approves with code 0 and a
 * generated reference that starts with TEST-.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Payments.Charge;
using Serilog;

namespace PriraTor.WebApps.Payments.Providers.PriraTorTest
{
    /// <summary>
    /// Declines every charge, unless a test has set <see cref="PriraTorTestProvider.ApprovesCharges"/>.
    /// </summary>
    public class PriraTorTestChargeCapability : IProviderCapability
    {
        private readonly ILogger _logger = Log.ForContext<PriraTorTestChargeCapability>();

        public string Id => "charge";

        public string Name => "Test charge";

        public string Description => "Declines every charge; no money is taken";

        public bool CanCharge => true;

        public IEnumerable<ProviderSetting> GetCapabilitySettings() => new ProviderSetting[0];

        public Task<ChargeResponse> Charge(ChargeContext context, CancellationToken cancellationToken)
        {
            // Charge may be null, so the amount and currency are read with null-conditionals; the
            // flag is logged to tell approvals from declines.
            _logger.Debug("Test charge of {amount} {currency}: approved {approved}", context.Charge?.Amount, context.Charge?.Currency, PriraTorTestProvider.ApprovesCharges);

            // The flag is static and read on every call, so one change affects every instance that
            // uses the test provider at once.
            if (!PriraTorTestProvider.ApprovesCharges)
                return Task.FromResult(ChargeResponse.Declined("Declined by the test provider", 1));

            // The reference is the first 12 hex digits of a new Guid, upper-cased, for example
            // TEST-3F2A9C1B0D4E.
            return Task.FromResult(new ChargeResponse
            {
                Success = true,
                Reference = "TEST-" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant(),
                Message = "Approved by the test provider",
                ResponseCode = 0
            });
        }
    }
}
