/*
 * Event-sourced submission of a form. It starts Waiting and may record a payment; Start then moves
 * it to Submitting, and Complete or Fail moves it to its end. Every step checks the status with
 * guard and throws InvalidOperationException when the step is not allowed. The payment methods and
 * Start all require Waiting.
 */
using System;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Forms.Domain.Events.Submission;
using PriraTor.WebApps.Forms.Submissions.Queries;

namespace PriraTor.WebApps.Forms.Domain
{
    /// <summary>
    /// One handing in of a form: it waits (for its payment, when the page charges), is submitted
    /// through the page's outputs, and completes or fails.
    /// </summary>
    public class Submission : AggregateRoot
    {
        private Guid _formId;
        private string _pageId;
        private string _userId;
        /// <summary>
        /// Null until StartPayment records a payment.
        /// </summary>
        private Guid? _paymentId;
        private SubmissionStatus _status;

        private Submission()
        {
        }

        public Submission(Guid id, Guid formId, string pageId, string userId)
        {
            Id = id;
            ApplyChange(new SubmissionCreated { FormId = formId, PageId = pageId, UserId = userId });
        }

        public Guid FormId => _formId;

        public string PageId => _pageId;

        public string UserId => _userId;

        public Guid? PaymentId => _paymentId;

        public SubmissionStatus Status => _status;

        public void StartPayment(Guid paymentId)
        {
            guard(SubmissionStatus.Waiting);
            // Only the payment id is applied and the status stays Waiting, so the payment outcome
            // methods and Start still pass their guard.
            ApplyChange(new SubmissionPaymentStarted { PaymentId = paymentId });
        }

        public void PaymentSuccessful()
        {
            guard(SubmissionStatus.Waiting);
            // Falls back to the default Guid when no payment was started, because
            // GetValueOrDefault does not throw on a missing value.
            ApplyChange(new SubmissionPaymentSuccessful { PaymentId = _paymentId.GetValueOrDefault() });
        }

        public void PaymentFailed()
        {
            guard(SubmissionStatus.Waiting);
            ApplyChange(new SubmissionPaymentFailed { PaymentId = _paymentId.GetValueOrDefault() });
        }

        public void Start()
        {
            guard(SubmissionStatus.Waiting);
            ApplyChange(new SubmissionStarted());
        }

        public void Complete()
        {
            guard(SubmissionStatus.Submitting);
            ApplyChange(new SubmissionComplete());
        }

        public void Fail(string error)
        {
            // Fail is accepted while Waiting or Submitting, but not once the submission is
            // Complete or Failed.
            guard(SubmissionStatus.Waiting, SubmissionStatus.Submitting);
            ApplyChange(new SubmissionFailed { Error = error });
        }

        private void guard(params SubmissionStatus[] allowed)
        {
            if (Array.IndexOf(allowed, _status) < 0)
                throw new InvalidOperationException($"Submission {Id} is {_status}, not {string.Join(" or ", allowed)}");
        }

        private void Apply(SubmissionCreated e)
        {
            // Takes the event's aggregate id when present; otherwise keeps the Id the constructor
            // set.
            Id = e.AggregateId == Guid.Empty ? Id : e.AggregateId;
            _formId = e.FormId;
            _pageId = e.PageId;
            _userId = e.UserId;
            // Every submission starts Waiting, whether or not its page charges.
            _status = SubmissionStatus.Waiting;
        }

        private void Apply(SubmissionPaymentStarted e) => _paymentId = e.PaymentId;

        private void Apply(SubmissionStarted e) => _status = SubmissionStatus.Submitting;

        private void Apply(SubmissionComplete e) => _status = SubmissionStatus.Complete;

        private void Apply(SubmissionFailed e) => _status = SubmissionStatus.Failed;
    }
}
