using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Payments.Charge;
using Serilog;

namespace PriraTor.WebApps.Payments.Providers.PriraTorTest
{
    /// <summary>
    /// Answers a charge with the outcome set on the instance; an instance without one declines.
    /// </summary>
    public class PriraTorTestChargeCapability : IProviderCapability
    {
        private readonly ILogger _logger = Log.ForContext<PriraTorTestChargeCapability>();

        public string Id => "charge";

        public string Name => "Test charge";

        public string Description => "Answers every charge with the instance's outcome; no money is taken";

        public bool CanCharge => true;

        public IEnumerable<ProviderSetting> GetCapabilitySettings() => new ProviderSetting[0];

        public Task<ChargeResponse> Charge(ChargeContext context, CancellationToken cancellationToken)
        {
            var outcome = ChargeContext.Value(context.ConnectionSettings, PriraTorTestProvider.OutcomeSetting);
            _logger.Debug("Test charge of {amount} {currency}: {outcome}", context.Charge?.Amount, context.Charge?.Currency, outcome);

            if (outcome != PriraTorTestProvider.Approve)
                return Task.FromResult(ChargeResponse.Declined("Declined by the test provider", 1));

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
