/*
 * Event-sourced payment for one submission: Start, Succeed and Fail each check the status with
 * guard and raise one event whose Apply sets the new status. No method lists Successful or Failed
 * as allowed, so once there the payment accepts no further step.
 */
using System;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Forms.Domain.Entities;
using PriraTor.WebApps.Forms.Domain.Events.Payments;

namespace PriraTor.WebApps.Forms.Domain
{
    /// <summary>
    /// The charge of one submission: created, started with the provider as a transaction, then
    /// successful or failed.
    /// </summary>
    public class Payment : AggregateRoot
    {
        private Guid _submissionId;
        private Guid _formId;
        private string _pageId;
        private PaymentStatus _status;

        private Payment()
        {
        }

        public Payment(Guid id, Guid submissionId, Guid formId, string pageId)
        {
            Id = id;
            // Id is set before the event so that the creation Apply keeps it when the event
            // carries no aggregate id.
            ApplyChange(new PaymentCreated { SubmissionId = submissionId, FormId = formId, PageId = pageId });
        }

        public Guid SubmissionId => _submissionId;

        public Guid FormId => _formId;

        public string PageId => _pageId;

        public PaymentStatus Status => _status;

        public void Start(Guid transactionId)
        {
            guard(PaymentStatus.Created);
            // The transaction id is kept only on the event; the aggregate stores none.
            ApplyChange(new PaymentStarted { TransactionId = transactionId });
        }

        public void Succeed()
        {
            guard(PaymentStatus.Started);
            // The submission id is copied onto the outcome event, so the event itself names the
            // submission.
            ApplyChange(new PaymentSuccessful { SubmissionId = _submissionId });
        }

        public void Fail(string reason)
        {
            // A payment can fail while still Created, before reaching the provider, as well as
            // after Start.
            guard(PaymentStatus.Created, PaymentStatus.Started);
            ApplyChange(new PaymentFailed { SubmissionId = _submissionId, Reason = reason });
        }

        private void guard(params PaymentStatus[] allowed)
        {
            if (Array.IndexOf(allowed, _status) < 0)
                throw new InvalidOperationException($"Payment {Id} is {_status}, not {string.Join(" or ", allowed)}");
        }

        private void Apply(PaymentCreated e)
        {
            Id = e.AggregateId == Guid.Empty ? Id : e.AggregateId;
            _submissionId = e.SubmissionId;
            _formId = e.FormId;
            _pageId = e.PageId;
            _status = PaymentStatus.Created;
        }

        private void Apply(PaymentStarted e) => _status = PaymentStatus.Started;

        private void Apply(PaymentSuccessful e) => _status = PaymentStatus.Successful;

        private void Apply(PaymentFailed e) => _status = PaymentStatus.Failed;
    }
}
