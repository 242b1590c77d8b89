using System;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Forms.Domain.Events.Payments
{
    /// <summary>
    /// The charge asked for by a submission; the payment process manager sends it to the provider.
    /// </summary>
    public class PaymentCreated : DomainEvent
    {
        public Guid SubmissionId { get; set; }

        public Guid FormId { get; set; }

        public string PageId { get; set; }
    }

    /// <summary>
    /// The charge went to the provider as the transaction <see cref="TransactionId"/>.
    /// </summary>
    public class PaymentStarted : DomainEvent
    {
        public Guid TransactionId { get; set; }
    }

    public class PaymentSuccessful : DomainEvent
    {
        public Guid SubmissionId { get; set; }
    }

    public class PaymentFailed : DomainEvent
    {
        public Guid SubmissionId { get; set; }

        public string Reason { get; set; }
    }
}
