using System;
using PriraTor.WebApps.Payments.Transactions;

namespace PriraTor.WebApps.Payments.Charge
{
    /// <summary>
    /// A charge through a capability of a provider instance. Settings are the form page's
    /// capability settings with their placeholders already filled in; the payment field's data is
    /// in ChargeRequest.Metadata.cs.
    /// </summary>
    public partial class ChargeRequest
    {
        public Guid InstanceId { get; set; }

        public string CapabilityId { get; set; }

        public SettingValue[] Settings { get; set; } = new SettingValue[0];

        public ChargeDetails Charge { get; set; }

        public ChargeSource Source { get; set; }
    }
}
