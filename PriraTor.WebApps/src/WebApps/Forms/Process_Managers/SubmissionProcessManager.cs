/*
 * Runs the submission process as MassTransit messages arrive: the router forwards
 * SubmissionCreated, PaymentSuccessful, PaymentFailed and FormApproving to the receiver. Progress
 * per submission is kept in SubmissionProcessManagerContext. A submission already known is ignored
 * on SubmissionCreated, and payment answers are acted on only while the submission is Paying.
 * Changes to the submission, payment and form aggregates come from the "forms" event repository
 * and are committed through its unit of work. The submit path checks the quota, delivers unless
 * review is on, then completes the submission. The deliver path waits for the form in the read
 * model and runs the page's generators and then its outputs against one shared context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using MassTransit;
using MediatR;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.Forms.Domain.Events.Form;
using PriraTor.WebApps.Forms.Domain.Events.Payments;
using PriraTor.WebApps.Forms.Domain.Events.Submission;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Generators;
using PriraTor.WebApps.Forms.Output;
using PriraTor.WebApps.Forms.Queries;
using PriraTor.WebApps.Forms.Throughput;
using Serilog;
using DomainForm = PriraTor.WebApps.Forms.Domain.Form;
using DomainPayment = PriraTor.WebApps.Forms.Domain.Payment;
using DomainSubmission = PriraTor.WebApps.Forms.Domain.Submission;

namespace PriraTor.WebApps.Forms.Process_Managers
{
    /// <summary>
    /// Takes a handed-in form through its submission: the payment when the page charges, the quota,
    /// then either a hold for review or the page's artefacts and outputs; an approved form that was
    /// held for review gets its artefacts and outputs then.
    /// </summary>
    public class SubmissionProcessManagerReceiver
    {
        private const string Repository = "forms";

        private readonly SubmissionProcessManagerContext _context;
        private readonly IIndex<string, IRepository<IDomainEvent>> _repositories;
        private readonly Func<IPageLocator<IFormsPage>> _pages;
        private readonly Func<IFormStorageRepository> _formStorage;
        private readonly Func<IGeneratorStrategy> _generators;
        /// <summary>
        /// Factories are resolved at each use, so every call gets whatever instance the container
        /// hands out then.
        /// </summary>
        private readonly Func<IOutputStrategy> _outputs;
        private readonly Func<IQuotaFacade> _quota;
        private readonly Func<IMediator> _mediator;
        private readonly ILogger _logger = Log.ForContext<SubmissionProcessManagerReceiver>();

        public SubmissionProcessManagerReceiver(SubmissionProcessManagerContext context, IIndex<string, IRepository<IDomainEvent>> repositories,
            Func<IPageLocator<IFormsPage>> pages, Func<IFormStorageRepository> formStorage, Func<IGeneratorStrategy> generators,
            Func<IOutputStrategy> outputs, Func<IQuotaFacade> quota, Func<IMediator> mediator)
        {
            _context = context;
            _repositories = repositories;
            _pages = pages;
            _formStorage = formStorage;
            _generators = generators;
            _outputs = outputs;
            _quota = quota;
            _mediator = mediator;
        }

        public async Task Receive(SubmissionCreated created, CancellationToken cancellationToken)
        {
            var submissionId = created.AggregateId;
            // Any recorded state means the submission was already taken up, so a redelivered
            // SubmissionCreated does nothing.
            if (await _context.GetState(submissionId) != null)
                return;
            // Created is written before any other step, so a redelivery returns early even if a
            // later step throws.
            await _context.SetState(submissionId, SubmissionProcessState.Created);

            var repository = _repositories[Repository];
            var submission = repository.Get<DomainSubmission>(submissionId);
            var page = _pages().GetPage(created.PageId);
            // A missing page fails the submission right away, with no payment and no quota check.
            if (page == null)
            {
                await fail(repository, submission, $"Forms page {created.PageId} does not exist", cancellationToken);
                return;
            }

            if (page.Payments.Enabled)
            {
                var payment = new DomainPayment(Guid.NewGuid(), submissionId, created.FormId, created.PageId);
                submission.StartPayment(payment.Id);
                repository.Add(payment);
                // The commit hands the payment to its process, whose answer may come back at once.
                await _context.SetState(submissionId, SubmissionProcessState.Paying, payment.Id);
                await repository.UnitOfWork.Commit(cancellationToken, submissionId);
                _logger.Information("Submission {submissionId} waits for payment {paymentId}", submissionId, payment.Id);
                return;
            }

            // Without payments, the quota check and delivery happen within this same message.
            await submit(repository, submission, page, cancellationToken);
        }

        public async Task Receive(PaymentSuccessful paid, CancellationToken cancellationToken)
        {
            // Unknown, Created, Submitting, Complete and Failed all make the answer a no-op. Only
            // a submission waiting for payment moves on.
            if (await _context.GetState(paid.SubmissionId) != SubmissionProcessState.Paying)
                return;

            var repository = _repositories[Repository];
            var submission = repository.Get<DomainSubmission>(paid.SubmissionId);
            // The payment result is recorded first, so if the page is missing, fail commits the
            // payment result and the failure together.
            submission.PaymentSuccessful();
            var page = _pages().GetPage(submission.PageId);
            if (page == null)
            {
                await fail(repository, submission, $"Forms page {submission.PageId} does not exist", cancellationToken);
                return;
            }

            await submit(repository, submission, page, cancellationToken);
        }

        public async Task Receive(PaymentFailed failed, CancellationToken cancellationToken)
        {
            if (await _context.GetState(failed.SubmissionId) != SubmissionProcessState.Paying)
                return;

            var repository = _repositories[Repository];
            var submission = repository.Get<DomainSubmission>(failed.SubmissionId);
            submission.PaymentFailed();
            // The payment's reason is carried into the error, for example "Payment failed: Card
            // declined".
            await fail(repository, submission, $"Payment failed: {failed.Reason}", cancellationToken);
        }

        /// <summary>
        /// A form held for review is delivered once approved; one delivered on submission is approved
        /// straight away.
        /// </summary>
        public async Task Receive(FormApproving approving, CancellationToken cancellationToken)
        {
            var repository = _repositories[Repository];
            var form = repository.Get<DomainForm>(approving.AggregateId);
            // Only a form that is still Approving is handled, so a redelivery after approval does
            // nothing.
            if (form == null || form.Status != FormStatus.Approving)
                return;

            var page = _pages().GetPage(form.PageId);
            if (page == null)
            {
                // Nothing is committed here; the form stays Approving.
                _logger.Error("Form {formId} cannot be approved: forms page {pageId} does not exist", form.Id, form.PageId);
                return;
            }

            if (page.ReviewEnabled)
            {
                // The submission id comes from the read model. If the form or its id is missing
                // there, Guid.Empty is passed on to delivery.
                var submissionId = (await _mediator().Send(new FormQuery(form.Id), cancellationToken)).Form?.SubmissionId;
                try
                {
                    await deliver(page, form.Id, submissionId.GetValueOrDefault(), cancellationToken);
                }
                catch (Exception e)
                {
                    // The exception is logged and not rethrown, so the message counts as consumed.
                    // Nothing is committed, and the form stays Approving.
                    _logger.Error(e, "Delivering approved form {formId} failed; it stays approving", form.Id);
                    return;
                }
            }

            // Reached after delivery when review is on, or straight away when it is off. The
            // commit uses the message's correlation id.
            form.Approved();
            await repository.UnitOfWork.Commit(cancellationToken, approving.CorrelationId);
        }

        private async Task submit(IRepository<IDomainEvent> repository, DomainSubmission submission, IFormsPage page, CancellationToken cancellationToken)
        {
            // When the quota check returns false, the submission fails before anything is
            // delivered.
            if (!await _quota().Process(submission.Id, cancellationToken))
            {
                await fail(repository, submission, "Quota for form submission exceeded", cancellationToken);
                return;
            }

            // Start is committed and the state becomes Submitting before delivery, so payment
            // answers that arrive later are ignored.
            submission.Start();
            await repository.UnitOfWork.Commit(cancellationToken, submission.Id);
            await _context.SetState(submission.Id, SubmissionProcessState.Submitting, submission.PaymentId);

            // With review on, nothing is delivered now; delivery happens when the approved form's
            // FormApproving message is handled.
            if (!page.ReviewEnabled)
            {
                try
                {
                    await deliver(page, submission.FormId, submission.Id, cancellationToken);
                }
                catch (Exception e)
                {
                    // Any exception from delivery fails the submission. This includes the
                    // read-model wait running out, missing stored data, and generator or output
                    // errors. Outputs that already ran are not undone.
                    _logger.Error(e, "Delivering submission {submissionId} failed", submission.Id);
                    await fail(repository, submission, e.Message, cancellationToken);
                    return;
                }
            }

            // Completion of the submission, Submitted on the form and, with review on, PutOnHold
            // are all committed in one unit of work.
            var form = repository.Get<DomainForm>(submission.FormId);
            submission.Complete();
            form.Submitted(submission.Id);
            if (page.ReviewEnabled)
                form.PutOnHold();
            await repository.UnitOfWork.Commit(cancellationToken, submission.Id);
            // The payment id, if any, is kept with the final state.
            await _context.SetState(submission.Id, SubmissionProcessState.Complete, submission.PaymentId);
            _logger.Information("Submission {submissionId} of form {formId} complete", submission.Id, submission.FormId);
        }

        private async Task deliver(IFormsPage page, Guid formId, Guid submissionId, CancellationToken cancellationToken)
        {
            // The read model takes a new form from the bus, which may not have brought it yet.
            var form = (await _mediator().Send(new FormQuery(formId), cancellationToken)).Form;
            // One query plus up to 150 retries 200 ms apart gives the read model about 30 seconds.
            // Cancellation ends the wait by throwing from Task.Delay.
            for (var attempt = 0; form == null && attempt < 150; attempt++)
            {
                await Task.Delay(200, cancellationToken);
                form = (await _mediator().Send(new FormQuery(formId), cancellationToken)).Form;
            }

            if (form == null)
                throw new InvalidOperationException($"Form {formId} is not in the read model");
            var storage = _formStorage();
            // A form that is in the read model but has no stored data stops delivery before any
            // generator runs.
            var stored = await storage.GetForm(formId, cancellationToken)
                         ?? throw new InvalidOperationException($"Form {formId} has no stored data");

            // Every generator and output receives this one context. All generators finish before
            // the first output runs, each in page order, and the first exception stops the rest.
            var context = new OutputStrategyContext(page, form, submissionId, new StoredFormAdapter(form, stored, storage), cancellationToken);
            foreach (var generator in page.Generators)
                await _generators().Generate(generator, context);
            foreach (var output in page.Outputs)
                await _outputs().Run(output, context);
        }

        private async Task fail(IRepository<IDomainEvent> repository, DomainSubmission submission, string error, CancellationToken cancellationToken)
        {
            // The failure is committed on the aggregate before the process state becomes Failed.
            // The state keeps the payment id and the error text.
            submission.Fail(error);
            await repository.UnitOfWork.Commit(cancellationToken, submission.Id);
            await _context.SetState(submission.Id, SubmissionProcessState.Failed, submission.PaymentId, error);
            _logger.Warning("Submission {submissionId} failed: {error}", submission.Id, error);
        }
    }

    /// <summary>
    /// Hands the messages of the submission process to its receiver.
    /// </summary>
    public class SubmissionProcessManagerRouter :
        IConsumer<SubmissionCreated>,
        IConsumer<PaymentSuccessful>,
        IConsumer<PaymentFailed>,
        IConsumer<FormApproving>
    {
        private readonly SubmissionProcessManagerReceiver _receiver;

        public SubmissionProcessManagerRouter(SubmissionProcessManagerReceiver receiver)
        {
            _receiver = receiver;
        }

        /// <summary>
        /// Each Consume returns the receiver's task, so exceptions reach MassTransit.
        /// </summary>
        public Task Consume(ConsumeContext<SubmissionCreated> context) => _receiver.Receive(context.Message, context.CancellationToken);

        public Task Consume(ConsumeContext<PaymentSuccessful> context) => _receiver.Receive(context.Message, context.CancellationToken);

        public Task Consume(ConsumeContext<PaymentFailed> context) => _receiver.Receive(context.Message, context.CancellationToken);

        public Task Consume(ConsumeContext<FormApproving> context) => _receiver.Receive(context.Message, context.CancellationToken);
    }
}
