/*
 * Describes the Merchant Warrior provider: its id, display text, one card capability and the four
 * connection settings an instance needs.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Payments.Settings;

namespace PriraTor.WebApps.Payments.Providers.MerchantWarrior
{
    /// <summary>
    /// Card payments through the Merchant Warrior gateway. The gateway is a billing service that this
    /// installation cannot reach: its card capability stands in for it and declines every charge.
    /// </summary>
    public class MerchantWarriorProvider : IProvider
    {
        /// <summary>
        /// findProvider compares this with an instance's ProviderId, so instances holding the old
        /// value would no longer find this provider if it changed.
        /// </summary>
        public string Id => "merchantwarrior";

        public string Name => "Merchant Warrior";

        public string Description => "Card payments through the Merchant Warrior payment gateway";

        public string Website => "https://www.merchantwarrior.com";

        /// <summary>
        /// Created once per provider object, so every lookup through the same module returns the
        /// same capability object.
        /// </summary>
        public IEnumerable<IProviderCapability> Capabilities { get; } = new IProviderCapability[]
        {
            new MerchantWarriorCardCapability()
        };

        /// <summary>
        /// Returns a new array on each call. All four settings are Required, and apiPassphrase is
        /// the only SecretProviderSetting, so publicValues leaves it out. Environment is a select
        /// whose stored values are sandbox or production.
        /// </summary>
        public ProviderSetting[] GetConnectionSettings() => new ProviderSetting[]
        {
            new TextProviderSetting
            {
                Id = "merchantUUID", Name = "Merchant UUID", Description = "The merchant's identifier", Required = true
            },
            new TextProviderSetting
            {
                Id = "apiKey", Name = "API key", Description = "The merchant's API key", Required = true
            },
            new SecretProviderSetting
            {
                Id = "apiPassphrase", Name = "API passphrase", Description = "The merchant's API passphrase", Required = true
            },
            new SelectProviderSetting
            {
                Id = "environment", Name = "Environment", Description = "Which gateway the charges go to", Required = true,
                Options = new Dictionary<string, string> { ["sandbox"] = "Sandbox", ["production"] = "Production" }
            }
        };
    }
}
