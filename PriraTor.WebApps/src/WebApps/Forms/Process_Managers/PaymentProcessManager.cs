/*
 * Handles each PaymentCreated message the router passes on, and records progress in
 * PaymentProcessManagerContext so that a payment it has seen before is skipped. It builds a
 * ChargeRequest from the forms page's payment settings and the stored form's metadata, then asks
 * the payment provider service to charge. The outcome is recorded twice: on the Payment aggregate
 * in the "forms" event repository, and as Successful or Failed in the process state. Preparation
 * errors, declines and missing provider answers all end as Failed, with the reason stored in both
 * places.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using MassTransit;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.Forms.Domain.Events.Payments;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using PriraTor.WebApps.Payments;
using PriraTor.WebApps.Payments.Charge;
using PriraTor.WebApps.Payments.Transactions;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Runtime;
using Serilog;
using DomainPayment = PriraTor.WebApps.Forms.Domain.Payment;

namespace PriraTor.WebApps.Forms.Process_Managers
{
    /// <summary>
    /// Charges the payment of a submission through the payment provider instance of its page: the
    /// amount and the capability settings may hold placeholders for the form's values, and the
    /// payment field's value (such as the provider's card token) goes with the charge.
    /// </summary>
    public class PaymentProcessManagerReceiver
    {
        /// <summary>
        /// Key of the event repository in the indexed lookup; the submission process manager uses
        /// the same key.
        /// </summary>
        private const string Repository = "forms";

        private readonly PaymentProcessManagerContext _context;
        private readonly IIndex<string, IRepository<IDomainEvent>> _repositories;
        /// <summary>
        /// These Func dependencies are resolved at each call through Autofac's Func relationship,
        /// not once at construction.
        /// </summary>
        private readonly Func<IPageLocator<IFormsPage>> _pages;
        private readonly Func<IFormStorageRepository> _formStorage;
        private readonly Func<IPaymentProviderService> _providers;
        private readonly ILogger _logger = Log.ForContext<PaymentProcessManagerReceiver>();

        public PaymentProcessManagerReceiver(PaymentProcessManagerContext context, IIndex<string, IRepository<IDomainEvent>> repositories,
            Func<IPageLocator<IFormsPage>> pages, Func<IFormStorageRepository> formStorage, Func<IPaymentProviderService> providers)
        {
            _context = context;
            _repositories = repositories;
            _pages = pages;
            _formStorage = formStorage;
            _providers = providers;
        }

        public async Task Receive(PaymentCreated created, CancellationToken cancellationToken)
        {
            var paymentId = created.AggregateId;
            // Any recorded state means the payment was already handled or is being handled, so a
            // redelivered message is dropped. Because Charging is written before the provider is
            // called, a redelivery never starts a second charge.
            if (await _context.GetState(paymentId) != null)
                return;
            await _context.SetState(paymentId, PaymentProcessState.Charging);

            var repository = _repositories[Repository];
            var payment = repository.Get<DomainPayment>(paymentId);

            ChargeRequest request;
            // Failures while building the request, such as a missing page or an amount that is not
            // a number, fail the payment without contacting the provider. The exception message
            // becomes the reason.
            try
            {
                request = await chargeRequest(created, cancellationToken);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Payment {paymentId} could not be prepared", paymentId);
                payment.Fail(e.Message);
                await repository.UnitOfWork.Commit(cancellationToken, created.SubmissionId);
                await _context.SetState(paymentId, PaymentProcessState.Failed, null, e.Message);
                return;
            }

            var transaction = await _providers().Charge(request, cancellationToken);
            // The transaction id is recorded on the aggregate before the outcome, for declined
            // charges as well as successful ones.
            payment.Start(transaction.Id);
            // Success requires a response whose Success is true. A null response counts as a
            // decline with the default reason below.
            if (transaction.Response?.Success == true)
            {
                payment.Succeed();
                // The aggregate's events are committed before the process state changes to
                // Successful. The submission id is passed with the commit.
                await repository.UnitOfWork.Commit(cancellationToken, created.SubmissionId);
                await _context.SetState(paymentId, PaymentProcessState.Successful, transaction.Id);
                _logger.Information("Payment {paymentId} of submission {submissionId} taken as transaction {transactionId}", paymentId, created.SubmissionId, transaction.Id);
                return;
            }

            // The provider's message is used as the reason when there is one.
            var reason = transaction.Response?.Message ?? "No answer from the payment provider";
            payment.Fail(reason);
            await repository.UnitOfWork.Commit(cancellationToken, created.SubmissionId);
            await _context.SetState(paymentId, PaymentProcessState.Failed, transaction.Id, reason);
            _logger.Warning("Payment {paymentId} of submission {submissionId} declined: {reason}", paymentId, created.SubmissionId, reason);
        }

        private async Task<ChargeRequest> chargeRequest(PaymentCreated created, CancellationToken cancellationToken)
        {
            var page = _pages().GetPage(created.PageId) ?? throw new InvalidOperationException($"Forms page {created.PageId} does not exist");
            var payments = page.Payments;
            // When no stored form exists, the metadata is empty, so placeholders resolve without
            // any form values.
            var metadata = (await _formStorage().GetForm(created.FormId, cancellationToken))?.Metadata ?? new MetadataCollection();
            var filter = new FilterHelper(new FilterContextBuilderFactory().Default().AddMetadata(metadata).Build());

            // The amount is parsed with invariant culture and NumberStyles.Number. For example, "
            // 1,234.50 " gives 1234.50, while "12 EUR" fails and throws.
            var amountText = await filter.Process(payments.Charge.Amount);
            if (!decimal.TryParse(amountText, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount))
                throw new InvalidOperationException($"The amount \"{amountText}\" of the payment is not a number");

            // Settings keep their order and ids. A null Values array becomes empty, and only
            // values that contain filters are processed, so all other values pass through
            // unchanged.
            var settings = new SettingValue[payments.Settings.Length];
            for (var i = 0; i < settings.Length; i++)
            {
                var values = payments.Settings[i].Values ?? new string[0];
                var processed = new string[values.Length];
                for (var v = 0; v < values.Length; v++)
                    processed[v] = FilterHelper.ContainsFilters(values[v]) ? await filter.Process(values[v]) : values[v];
                settings[i] = new SettingValue { Id = payments.Settings[i].Id, Values = processed };
            }

            return new ChargeRequest
            {
                InstanceId = payments.InstanceId,
                CapabilityId = payments.CapabilityId,
                Settings = settings,
                Charge = new ChargeDetails
                {
                    Amount = amount,
                    Currency = payments.Charge.Currency,
                    Type = payments.Charge.Credit ? ChargeType.Credit : ChargeType.Debit
                },
                Source = new ChargeSource { PageId = created.PageId },
                Data = paymentData(page, metadata)
            };
        }

        /// <summary>
        /// The value of the page's payment field, its parts as a collection.
        /// </summary>
        private static IMetadataCollection paymentData(IFormsPage page, IReadOnlyMetadataCollection metadata)
        {
            var collection = new MetadataCollection();
            var field = paymentField(page.Fields);
            var value = field == null ? null : metadata[field.FieldName];
            if (value is ObjectMetadataItem items)
            {
                foreach (var item in items)
                    collection.Add(item);
            }
            else if (value != null)
            {
                collection.Add(value);
            }

            return collection;
        }

        /// <summary>
        /// Enabled payment fields at the top level come first. Otherwise each PageSeperator's
        /// fields are searched recursively, in order, and the first match wins. Disabled fields are
        /// never chosen.
        /// </summary>
        private static PaymentField paymentField(System.Collections.Generic.IEnumerable<Field> fields) =>
            fields.OfType<PaymentField>().FirstOrDefault(f => !f.Disabled)
            ?? fields.OfType<PageSeperator>().Select(section => paymentField(section.Fields)).FirstOrDefault(f => f != null);
    }

    /// <summary>
    /// Hands the messages of the payment process to its receiver.
    /// </summary>
    public class PaymentProcessManagerRouter : IConsumer<PaymentCreated>
    {
        private readonly PaymentProcessManagerReceiver _receiver;

        public PaymentProcessManagerRouter(PaymentProcessManagerReceiver receiver)
        {
            _receiver = receiver;
        }

        /// <summary>
        /// Returns the receiver's task, so an exception from Receive reaches MassTransit.
        /// </summary>
        public Task Consume(ConsumeContext<PaymentCreated> context) => _receiver.Receive(context.Message, context.CancellationToken);
    }
}
