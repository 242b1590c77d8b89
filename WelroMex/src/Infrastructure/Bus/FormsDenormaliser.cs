/*
 * Projects form, submission, campaign and payment domain events into the SQLite read model, one
 * event per consume call. Every Consume overload forwards its context to one Handle method. Handle
 * passes the message to the read model, times the projection, and logs how long it took and how
 * far behind the event's own timestamp it ran. Failures are logged and rethrown, so the bus sees
 * the message as failed. BusModule hosts this consumer on an endpoint that runs one message at a
 * time with retries off.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Forms.ReadModel;
using PriraTor.WebApps.Forms.Domain.Events;
using PriraTor.WebApps.Forms.Domain.Events.Campaign;
using PriraTor.WebApps.Forms.Domain.Events.Form;
using PriraTor.WebApps.Forms.Domain.Events.Submission;
using MassTransit;
using Serilog;
using PriraTor.WebApps.Forms.Domain.Events.Payments;

namespace WelroMex.Infrastructure.Bus
{

    /// <summary>
    /// Each event type needs both an IConsumer entry here and a matching Consume overload below: a
    /// type listed here without an overload will not compile, and a type left out here is not
    /// delivered to this consumer.
    /// </summary>
    internal class FormsDenormaliser :
        IConsumer<FormCreated>,
        IConsumer<FormSubmitting>,
        IConsumer<FormSubmitted>,
        IConsumer<FormAssignedToCampaign>,
        IConsumer<FormUnassignedFromCampaign>,
        IConsumer<FormPutOnHold>,
        IConsumer<FormDeleted>,
        IConsumer<HoldOnFormReleased>,
        IConsumer<FormRejected>,
        IConsumer<FormApproving>,
        IConsumer<FormApproved>,
        IConsumer<FormContactRemoved>,
        IConsumer<FormContactChanged>,
        IConsumer<SubmissionCreated>,
        IConsumer<SubmissionStarted>,
        IConsumer<SubmissionFailed>,
        IConsumer<SubmissionComplete>,
        IConsumer<SubmissionPaymentFailed>,
        IConsumer<SubmissionPaymentStarted>,
        IConsumer<SubmissionPaymentSuccessful>,
        IConsumer<CampaignCreated>,
        IConsumer<CampaignClosed>,
        IConsumer<CampaignOpened>,
        IConsumer<CampaignExpirySet>,
        IConsumer<CampaignExpiryChanged>,
        IConsumer<CampaignExpiryRemoved>,
        IConsumer<CampaignRenamed>,
        IConsumer<PaymentCreated>,
        IConsumer<PaymentFailed>,
        IConsumer<PaymentStarted>,
        IConsumer<PaymentSuccessful>
    {
        private readonly SqliteReadModel _readModel;
        private readonly ILogger _logger = Log.ForContext<FormsDenormaliser>();

        public FormsDenormaliser(SqliteReadModel readModel)
        {
            _readModel = readModel;
        }

        /// <summary>
        /// Passing ConsumeContext&lt;FormCreated&gt; where ConsumeContext&lt;IDomainEvent&gt; is
        /// expected compiles because the context interface is covariant and each event type is an
        /// IDomainEvent, so every overload shares one Handle.
        /// </summary>
        public async Task Consume(ConsumeContext<FormCreated> context) => await Handle(context);
        public async Task Consume(ConsumeContext<FormSubmitting> context) => await Handle(context);
        public async Task Consume(ConsumeContext<FormSubmitted> context) => await Handle(context);
        public async Task Consume(ConsumeContext<FormAssignedToCampaign> context) => await Handle(context);
        public async Task Consume(ConsumeContext<FormPutOnHold> context) => await Handle(context);
        public async Task Consume(ConsumeContext<HoldOnFormReleased> context) => await Handle(context);
        public async Task Consume(ConsumeContext<SubmissionCreated> context) => await Handle(context);
        public async Task Consume(ConsumeContext<SubmissionStarted> context) => await Handle(context);
        public async Task Consume(ConsumeContext<CampaignCreated> context) => await Handle(context);
        public async Task Consume(ConsumeContext<CampaignClosed> context) => await Handle(context);
        public async Task Consume(ConsumeContext<CampaignOpened> context) => await Handle(context);

        private async Task Handle(ConsumeContext<IDomainEvent> context)
        {
            var @event = context.Message;
            var sw = new Stopwatch();
            // now is assigned only when projection succeeds; the catch always rethrows, so the
            // logging after the try never runs without it.
            DateTimeOffset now;
            try
            {
                // Only the read-model call is timed, so the logged elapsed time excludes the
                // logging itself.
                sw.Start();
                await _readModel.Handle(@event);
                sw.Stop();
                // Captured right after projection, so the delay logged below runs from the event's
                // own timestamp to the end of projection; for example, an event stamped
                // 12:00:00.000 whose projection ends at 12:00:01.250 logs a delay of 1.25 seconds.
                now = DateTimeOffset.UtcNow;
            }
            catch (Exception ex)
            {
                // Logs the event id and runtime type at error level and the whole event only at
                // verbose level, then rethrows with the original stack so the consume fails and is
                // not treated as handled.
                _logger.Error(ex, "Failed to project event {eventId} : {eventType}", @event.Id, @event.GetType());
                _logger.Verbose("Event: {event}", @event);
                throw;
            }

            _logger.Verbose("Projection of {eventId} took {elapsed}", @event.Id, sw.Elapsed);
            _logger.Verbose("Projection delay of {eventId} - {delay}", @event.Id, now - @event.Timestamp);
        }

        public async Task Consume(ConsumeContext<FormDeleted> context) => await Handle(context);
        public async Task Consume(ConsumeContext<FormRejected> context) => await Handle(context);
        public async Task Consume(ConsumeContext<FormApproving> context) => await Handle(context);
        public async Task Consume(ConsumeContext<FormApproved> context) => await Handle(context);
        public async Task Consume(ConsumeContext<CampaignExpirySet> context) => await Handle(context);
        public async Task Consume(ConsumeContext<CampaignExpiryChanged> context) => await Handle(context);
        public async Task Consume(ConsumeContext<CampaignExpiryRemoved> context) => await Handle(context);
        public async Task Consume(ConsumeContext<CampaignRenamed> context) => await Handle(context);
        public async Task Consume(ConsumeContext<SubmissionFailed> context) => await Handle(context);
        public async Task Consume(ConsumeContext<SubmissionComplete> context) => await Handle(context);
        public async Task Consume(ConsumeContext<FormUnassignedFromCampaign> context) => await Handle(context);
        public async Task Consume(ConsumeContext<FormContactRemoved> context) => await Handle(context);
        public async Task Consume(ConsumeContext<FormContactChanged> context) => await Handle(context);
        public async Task Consume(ConsumeContext<SubmissionPaymentFailed> context) => await Handle(context);

        public async Task Consume(ConsumeContext<SubmissionPaymentStarted> context) => await Handle(context);

        public async Task Consume(ConsumeContext<SubmissionPaymentSuccessful> context) => await Handle(context);

        /// <summary>
        /// These payment overloads use block bodies but behave exactly like the one-line overloads
        /// above.
        /// </summary>
        public async Task Consume(ConsumeContext<PaymentCreated> context)
        {
            await Handle(context);
        }

        public async Task Consume(ConsumeContext<PaymentFailed> context)
        {
            await Handle(context);
        }

        public async Task Consume(ConsumeContext<PaymentStarted> context)
        {
            await Handle(context);
        }

        public async Task Consume(ConsumeContext<PaymentSuccessful> context)
        {
            await Handle(context);
        }
    }
}
