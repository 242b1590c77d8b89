using System.Collections.Generic;
using PriraTor.WebApps.Payments.Settings;

namespace PriraTor.WebApps.Payments.Providers.PriraTorTest
{
    /// <summary>
    /// A provider for trying the payment flow without a payment gateway: an instance approves or
    /// declines every charge, as its administrator set it. Nothing is approved unless an instance
    /// is set to.
    /// </summary>
    public class PriraTorTestProvider : IProvider
    {
        public const string OutcomeSetting = "outcome";
        public const string Approve = "approve";
        public const string Decline = "decline";

        public string Id => "prirator-test";

        public string Name => "Test provider";

        public string Description => "Approves or declines every charge without taking any money, for trying forms with payments";

        public string Website => null;

        public IEnumerable<IProviderCapability> Capabilities { get; } = new IProviderCapability[]
        {
            new PriraTorTestChargeCapability()
        };

        public ProviderSetting[] GetConnectionSettings() => new ProviderSetting[]
        {
            new SelectProviderSetting
            {
                Id = OutcomeSetting, Name = "Outcome", Description = "What every charge through this instance is answered with",
                Required = true,
                Options = new Dictionary<string, string> { [Decline] = "Decline every charge", [Approve] = "Approve every charge" }
            }
        };
    }
}
