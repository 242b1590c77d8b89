using System;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Forms.Domain.Events.Submission
{
    /// <summary>
    /// A form was handed in; the submission process manager takes it from here.
    /// </summary>
    public class SubmissionCreated : DomainEvent
    {
        public Guid FormId { get; set; }

        public string PageId { get; set; }

        public string UserId { get; set; }
    }

    public class SubmissionPaymentStarted : DomainEvent
    {
        public Guid PaymentId { get; set; }
    }

    public class SubmissionPaymentSuccessful : DomainEvent
    {
        public Guid PaymentId { get; set; }
    }

    public class SubmissionPaymentFailed : DomainEvent
    {
        public Guid PaymentId { get; set; }
    }

    /// <summary>
    /// The outputs of the page are being produced.
    /// </summary>
    public class SubmissionStarted : DomainEvent
    {
    }

    public class SubmissionComplete : DomainEvent
    {
    }

    public class SubmissionFailed : DomainEvent
    {
        public string Error { get; set; }
    }
}
