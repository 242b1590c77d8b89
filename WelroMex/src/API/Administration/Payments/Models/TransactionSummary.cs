using System;

namespace WelroMex.API.Administration.Payments.Models
{
    /// <summary>
    /// One transaction as listed; its instance is named by InstanceId among the response's Instances.
    /// </summary>
    public class TransactionSummary
    {
        public Guid Id { get; set; }

        public Guid InstanceId { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public decimal Amount { get; set; }

        public string Currency { get; set; }

        public bool Credit { get; set; }

        public string Reference { get; set; }

        public string PageId { get; set; }

        public TransactionStatus Status { get; set; }
    }
}
