/*
 * Loads one form by id, and holds the mapping from read records to query models that the other
 * form and payment handlers share. FormQueryHandler fetches the FormRecord. FormMapping.ToForm
 * then looks up the form's payment record, if it has one, and builds the Form. FormMapping also
 * defines the status groups that the summary queries count by.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Forms.ReadModel;

namespace PriraTor.WebApps.Forms.Queries
{
    /// <summary>
    /// One form; the result's Form is null when there is no such form.
    /// </summary>
    public class FormQuery : IRequest<FormQueryResult>
    {
        public FormQuery(Guid formId)
        {
            FormId = formId;
        }

        public Guid FormId { get; }
    }

    public class FormQueryResult
    {
        public Form Form { get; set; }
    }

    public class FormQueryHandler : IRequestHandler<FormQuery, FormQueryResult>
    {
        private readonly string _connectionString;

        public FormQueryHandler(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<FormQueryResult> Handle(FormQuery request, CancellationToken cancellationToken)
        {
            using (var context = new FormsReadContext(_connectionString))
            {
                // When no form matches, the record is null, ToForm passes that through, and the
                // result's Form is null.
                var record = await context.Forms.AsNoTracking().FirstOrDefaultAsync(f => f.Id == request.FormId, cancellationToken);
                return new FormQueryResult { Form = await FormMapping.ToForm(context, record, cancellationToken) };
            }
        }
    }

    /// <summary>
    /// Builds the query models from the read records.
    /// </summary>
    internal static class FormMapping
    {
        /// <summary>
        /// Stored times are UTC. Marking the kind keeps the offset at zero, whereas the
        /// DateTimeOffset constructor would give a value of unspecified kind the machine's local
        /// offset.
        /// </summary>
        public static DateTimeOffset Utc(DateTime value) => new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc));

        public static async Task<Form> ToForm(FormsReadContext context, FormRecord record, CancellationToken ct)
        {
            if (record == null)
                return null;

            // A second query runs only when the form points at a payment; a PaymentId with no
            // matching payment record leaves Payment null.
            var payment = record.PaymentId.HasValue
                ? await context.Payments.AsNoTracking().FirstOrDefaultAsync(p => p.Id == record.PaymentId.Value, ct)
                : null;
            return ToForm(record, payment);
        }

        /// <summary>
        /// The record must not be null. The stored int is the FormStatus value the projection
        /// wrote, so reordering FormStatus members would change what stored rows mean. Rejection
        /// exists only when a rejection timestamp is stored, and Contact when either contact field
        /// is set.
        /// </summary>
        public static Form ToForm(FormRecord record, PaymentRecord payment) => new Form
        {
            Id = record.Id,
            PageId = record.PageId,
            CampaignId = record.CampaignId,
            User = record.User,
            Token = record.Token,
            Status = (FormStatus)record.Status,
            Rejection = record.RejectionTimestamp.HasValue
                ? new Rejection { Comments = record.RejectionComments, UserId = record.RejectionUserId, Timestamp = Utc(record.RejectionTimestamp.Value) }
                : null,
            Contact = record.ContactEmail != null || record.ContactUserId != null
                ? new Contact { Email = record.ContactEmail, UserId = record.ContactUserId }
                : null,
            Payment = payment == null ? null : ToPayment(payment),
            SubmissionId = record.SubmissionId,
            Created = Utc(record.Created),
            Modified = Utc(record.Modified)
        };

        /// <summary>
        /// TransactionId becomes the empty Guid while the record has none, which is the case until
        /// the projection applies a PaymentStarted event.
        /// </summary>
        public static Payment ToPayment(PaymentRecord payment) => new Payment
        {
            Id = payment.Id,
            Status = (Domain.Entities.PaymentStatus)payment.Status,
            TransactionId = payment.TransactionId.GetValueOrDefault()
        };

        /// <summary>
        /// Statuses counted as active (being filled in), pending (handed in, not yet approved) and approved.
        /// </summary>
        public static readonly int Active = (int)FormStatus.IncompleteForm;

        /// <summary>
        /// Handed in but not yet approved. Together with Active and Approved this covers every
        /// FormStatus except Deleted.
        /// </summary>
        public static readonly int[] Pending = { (int)FormStatus.Submitting, (int)FormStatus.Submitted, (int)FormStatus.Held, (int)FormStatus.Approving };

        public static readonly int Approved = (int)FormStatus.Approved;
    }
}
