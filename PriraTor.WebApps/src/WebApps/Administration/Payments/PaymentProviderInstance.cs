using System;

namespace PriraTor.WebApps.Administration.Payments
{
    /// <summary>
    /// A payment provider configured by the administrator: the provider it uses and the connection
    /// settings for it. A deleted instance is kept, so older transactions still name it.
    /// </summary>
    public class PaymentProviderInstance
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        public bool Deleted { get; set; }

        public string ProviderId { get; set; }

        public ProviderSetting[] Settings { get; set; } = new ProviderSetting[0];
    }
}
