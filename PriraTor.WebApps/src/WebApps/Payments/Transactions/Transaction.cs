using System;
using PriraTor.WebApps.Payments.Charge;

namespace PriraTor.WebApps.Payments.Transactions
{
    /// <summary>
    /// A charge made through a provider instance, with the provider's answer.
    /// </summary>
    public class Transaction
    {
        public Guid Id { get; set; }

        public Guid InstanceId { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public ChargeDetails Charge { get; set; }

        public ChargeSource Source { get; set; }

        public ChargeResponse Response { get; set; }
    }
}
