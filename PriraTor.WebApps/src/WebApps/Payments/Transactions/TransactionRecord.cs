using System;
using PriraTor.WebApps.Payments.Charge;

namespace PriraTor.WebApps.Payments.Transactions
{
    /// <summary>
    /// A row of the Transactions table. Data holds the provider's response data as JSON.
    /// </summary>
    public class TransactionRecord
    {
        public Guid Id { get; set; }

        public Guid InstanceId { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public decimal Amount { get; set; }

        public string Currency { get; set; }

        public ChargeType Type { get; set; }

        public string PageId { get; set; }

        public bool Success { get; set; }

        public string Reference { get; set; }

        public string Message { get; set; }

        public int? ResponseCode { get; set; }

        public string Data { get; set; }
    }
}
