/*
 * Builds the forms read database by applying domain events to FormsReadContext records. Handle
 * takes one event, skips it if its id is already in ProjectedEvents, and passes it to apply.
 * There, creation events insert a record, and other events change an existing record through
 * update, which also stamps Modified with the event time. The change and the event's marker are
 * saved together. CatchUp pages through the event storage and feeds each event to Handle, so
 * events already delivered by the bus are skipped.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.Forms.Domain.Entities;
using PriraTor.WebApps.Forms.Domain.Events.Campaign;
using PriraTor.WebApps.Forms.Domain.Events.Form;
using PriraTor.WebApps.Forms.Domain.Events.Payments;
using PriraTor.WebApps.Forms.Domain.Events.Submission;
using PriraTor.WebApps.Forms.Queries;
using PriraTor.WebApps.Forms.Submissions.Queries;
using Serilog;

namespace PriraTor.WebApps.Forms.ReadModel
{
    /// <summary>
    /// Projects the forms events into the read database. Each event is applied once; <see cref="CatchUp"/>
    /// applies the stored events that the bus has not delivered, for example into a new database.
    /// </summary>
    public class SqliteReadModel
    {
        /// <summary>
        /// The catch-up batch size; a batch with fewer events than this ends the loop.
        /// </summary>
        private const int Page = 500;

        private readonly string _connectionString;
        private readonly IEventStorage<IDomainEvent> _storage;
        private readonly ILogger _logger = Log.ForContext<SqliteReadModel>();

        public SqliteReadModel(string connectionString, IEventStorage<IDomainEvent> storage)
        {
            _connectionString = connectionString;
            _storage = storage;
        }

        public async Task CatchUp(CancellationToken ct)
        {
            // Creates the database and its tables when they are missing, in a short-lived context
            // of its own, so an empty database can be filled.
            using (var context = new FormsReadContext(_connectionString))
                await context.Database.EnsureCreatedAsync(ct);

            var applied = 0;
            Guid? since = null;
            while (true)
            {
                // Example: with 1200 stored events the batches hold 500, 500 and 200, and the loop
                // stops after the third. With exactly 1000 events a third, empty batch is fetched
                // before it stops.
                var events = (await _storage.GetEventsSince(since, Page)).ToList();
                foreach (var @event in events)
                {
                    // Only events that Handle actually applies are counted; skipped repeats and
                    // unrelated events are not.
                    if (await Handle(@event))
                        applied++;
                }

                if (events.Count < Page)
                    break;
                // The last event's id becomes the starting point for the next batch.
                since = events.Last().Id;
            }

            _logger.Information("Forms read model caught up, {count} events applied", applied);
        }

        /// <summary>
        /// Applies the event; false when it was applied before or is not a forms event.
        /// </summary>
        public async Task<bool> Handle(IDomainEvent @event)
        {
            // Each event gets its own context, so nothing pending from one event is saved with
            // another.
            using (var context = new FormsReadContext(_connectionString))
            {
                if (await context.ProjectedEvents.AnyAsync(p => p.Id == @event.Id))
                    return false;

                // An unrelated event type, or an update whose record does not exist yet, saves
                // nothing and writes no marker, so the same event is tried again when it is next
                // delivered.
                if (!await apply(context, @event))
                    return false;

                // The marker joins the record change in the same context, so one SaveChangesAsync
                // writes both.
                context.ProjectedEvents.Add(new ProjectedEvent { Id = @event.Id });
                await context.SaveChangesAsync();
                return true;
            }
        }

        private static async Task<bool> apply(FormsReadContext context, IDomainEvent @event)
        {
            // Record times come from the event, not the clock, so applying the same events again
            // gives the same values.
            var at = @event.Timestamp.UtcDateTime;
            switch (@event)
            {
                // Creation events insert a record directly; they are the only cases that do not
                // need an existing record.
                case FormCreated e:
                    context.Forms.Add(new FormRecord
                    {
                        Id = e.AggregateId, PageId = e.PageId, Token = e.Token, Status = (int)FormStatus.IncompleteForm,
                        Created = at, Modified = at
                    });
                    return true;
                case FormContactChanged e:
                    return await form(context, e, at, f => (f.ContactEmail, f.ContactUserId) = (e.Email, e.UserId));
                case FormContactRemoved e:
                    return await form(context, e, at, f => (f.ContactEmail, f.ContactUserId) = (null, null));
                case FormAssignedToCampaign e:
                    return await form(context, e, at, f => f.CampaignId = e.CampaignId);
                case FormUnassignedFromCampaign e:
                    return await form(context, e, at, f => f.CampaignId = null);
                // Stores which submission the form is in and who handed it in; SubmissionFailed
                // later checks SubmissionId before rolling the form back.
                case FormSubmitting e:
                    return await form(context, e, at, f =>
                    {
                        f.Status = (int)FormStatus.Submitting;
                        f.SubmissionId = e.SubmissionId;
                        f.User = e.UserId;
                    });
                case FormSubmitted e:
                    return await form(context, e, at, f => f.Status = (int)FormStatus.Submitted);
                case FormPutOnHold e:
                    return await form(context, e, at, f => f.Status = (int)FormStatus.Held);
                // Release always returns the form to Submitted, whatever state it had before the
                // hold.
                case HoldOnFormReleased e:
                    return await form(context, e, at, f => f.Status = (int)FormStatus.Submitted);
                case FormApproving e:
                    return await form(context, e, at, f => f.Status = (int)FormStatus.Approving);
                case FormApproved e:
                    return await form(context, e, at, f => f.Status = (int)FormStatus.Approved);
                // The form counts as active again. Its rejection fields are replaced by each later
                // rejection, and none of the other events here clears them.
                case FormRejected e:
                    return await form(context, e, at, f =>
                    {
                        f.Status = (int)FormStatus.IncompleteForm;
                        f.RejectionComments = e.Comment;
                        f.RejectionUserId = e.UserId;
                        f.RejectionTimestamp = at;
                    });
                case FormDeleted e:
                    return await form(context, e, at, f => f.Status = (int)FormStatus.Deleted);

                case SubmissionCreated e:
                    context.Submissions.Add(new SubmissionRecord
                    {
                        Id = e.AggregateId, FormId = e.FormId, PageId = e.PageId, UserId = e.UserId,
                        Status = (int)SubmissionStatus.Waiting, Created = at, Modified = at
                    });
                    return true;
                case SubmissionPaymentStarted e:
                    if (!await submission(context, e, at, s => s.PaymentId = e.PaymentId))
                        return false;
                    // FindAsync returns the instance tracked by this context that was just
                    // changed, so paid is not null here. The form gets the payment id without its
                    // Modified being changed.
                    var paid = await context.Submissions.FindAsync(e.AggregateId);
                    var payingForm = await context.Forms.FindAsync(paid.FormId);
                    if (payingForm != null)
                        payingForm.PaymentId = e.PaymentId;
                    return true;
                case SubmissionPaymentSuccessful e:
                    // These payment events only stamp the submission's Modified.
                    return await submission(context, e, at, s => { });
                case SubmissionPaymentFailed e:
                    return await submission(context, e, at, s => { });
                case SubmissionStarted e:
                    return await submission(context, e, at, s => s.Status = (int)SubmissionStatus.Submitting);
                case SubmissionComplete e:
                    return await submission(context, e, at, s => s.Status = (int)SubmissionStatus.Complete);
                case SubmissionFailed e:
                    if (!await submission(context, e, at, s =>
                        {
                            s.Status = (int)SubmissionStatus.Failed;
                            s.Error = e.Error;
                        }))
                        return false;
                    // The form of a failed submission can be changed and handed in again.
                    var failed = await context.Submissions.FindAsync(e.AggregateId);
                    var failedForm = await context.Forms.FindAsync(failed.FormId);
                    // The form is rolled back only while it still points at this submission and is
                    // Submitting, so the failure of an older submission, or a form that has
                    // already moved on, is left alone. Modified is set by hand because the form
                    // helper is not used here.
                    if (failedForm != null && failedForm.SubmissionId == failed.Id && failedForm.Status == (int)FormStatus.Submitting)
                    {
                        failedForm.Status = (int)FormStatus.IncompleteForm;
                        failedForm.Modified = at;
                    }

                    return true;

                case CampaignCreated e:
                    // A new campaign starts open with no expiry, from the property defaults.
                    context.Campaigns.Add(new CampaignRecord { Id = e.AggregateId, PageId = e.PageId, Name = e.Name, Created = at, Modified = at });
                    return true;
                case CampaignRenamed e:
                    return await campaign(context, e, at, c => c.Name = e.Name);
                case CampaignClosed e:
                    return await campaign(context, e, at, c => c.Closed = true);
                case CampaignOpened e:
                    return await campaign(context, e, at, c => c.Closed = false);
                case CampaignExpirySet e:
                    // The expiry is stored as a UTC DateTime, like every other time in the read
                    // model.
                    return await campaign(context, e, at, c => c.Expiry = e.Expiry.UtcDateTime);
                case CampaignExpiryChanged e:
                    return await campaign(context, e, at, c => c.Expiry = e.Expiry.UtcDateTime);
                case CampaignExpiryRemoved e:
                    return await campaign(context, e, at, c => c.Expiry = null);

                case PaymentCreated e:
                    // A new payment starts as Created, with no transaction id until
                    // PaymentStarted.
                    context.Payments.Add(new PaymentRecord
                    {
                        Id = e.AggregateId, SubmissionId = e.SubmissionId, FormId = e.FormId, Status = (int)PaymentStatus.Created,
                        Created = at, Modified = at
                    });
                    return true;
                case PaymentStarted e:
                    return await payment(context, e, at, p =>
                    {
                        p.Status = (int)PaymentStatus.Started;
                        p.TransactionId = e.TransactionId;
                    });
                case PaymentSuccessful e:
                    return await payment(context, e, at, p => p.Status = (int)PaymentStatus.Successful);
                case PaymentFailed e:
                    return await payment(context, e, at, p =>
                    {
                        p.Status = (int)PaymentStatus.Failed;
                        p.Reason = e.Reason;
                    });
                // Events of other kinds return false, so they are neither applied nor marked.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each helper binds update to one table and a touch that stamps Modified with the event
        /// time.
        /// </summary>
        private static Task<bool> form(FormsReadContext context, IDomainEvent e, DateTime at, Action<FormRecord> change) =>
            update(context.Forms, e, at, change, f => f.Modified = at);

        private static Task<bool> submission(FormsReadContext context, IDomainEvent e, DateTime at, Action<SubmissionRecord> change) =>
            update(context.Submissions, e, at, change, s => s.Modified = at);

        private static Task<bool> campaign(FormsReadContext context, IDomainEvent e, DateTime at, Action<CampaignRecord> change) =>
            update(context.Campaigns, e, at, change, c => c.Modified = at);

        private static Task<bool> payment(FormsReadContext context, IDomainEvent e, DateTime at, Action<PaymentRecord> change) =>
            update(context.Payments, e, at, change, p => p.Modified = at);

        /// <summary>
        /// Finds the record by the event's aggregate id and returns false, with nothing changed,
        /// when it is missing. The touch runs after the change, so Modified ends as the event time
        /// even if the change wrote it too.
        /// </summary>
        private static async Task<bool> update<T>(DbSet<T> set, IDomainEvent e, DateTime at, Action<T> change, Action<T> touch) where T : class
        {
            var record = await set.FindAsync(e.AggregateId);
            if (record == null)
                return false;
            change(record);
            touch(record);
            return true;
        }
    }
}
