using System;
using PriraTor.WebApps.Forms.Domain.Entities;

namespace PriraTor.WebApps.Forms.Queries
{
    /// <summary>
    /// A form as the read model holds it; listed to its user as a saved form under its token.
    /// </summary>
    public class Form : Sessions.IForm
    {
        public Guid Id { get; set; }
        public string PageId { get; set; }
        public Guid? CampaignId { get; set; }

        /// <summary>
        /// The user who last handed the form in.
        /// </summary>
        public string User { get; set; }

        public string Token { get; set; }
        public FormStatus Status { get; set; }

        /// <summary>
        /// Why the form was last sent back; null when it never was.
        /// </summary>
        public Rejection Rejection { get; set; }

        public Contact Contact { get; set; }

        /// <summary>
        /// The payment of the last submission that charged; null when none did.
        /// </summary>
        public Payment Payment { get; set; }

        public Guid? SubmissionId { get; set; }
        public DateTimeOffset Created { get; set; }
        public DateTimeOffset Modified { get; set; }

        DateTimeOffset Sessions.IForm.LastAccessed => Modified;

        string Sessions.IForm.Name => Token;
    }

    public enum FormStatus
    {
        IncompleteForm,
        Submitting,
        Submitted,
        Held,
        Approving,
        Approved,
        Deleted
    }

    public class Contact
    {
        public string Email { get; set; }
        public string UserId { get; set; }
    }

    public class Rejection
    {
        public string Comments { get; set; }
        public string UserId { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class Payment
    {
        public Guid Id { get; set; }
        public PaymentStatus Status { get; set; }
        public Guid TransactionId { get; set; }
    }
}
