/*
 * Event-sourced form whose status moves through guarded steps. Each step checks the current status
 * with guard and throws InvalidOperationException when the step is not allowed; otherwise it
 * raises an event whose Apply sets the new status. The contact and campaign methods have no guard
 * and return without an event when nothing would change. Approve and Reject first release a hold,
 * so one call may raise two events.
 */
using System;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Forms.Domain.Events.Form;
using PriraTor.WebApps.Forms.Queries;

namespace PriraTor.WebApps.Forms.Domain
{
    /// <summary>
    /// A form of a page through its life: filled in (incomplete), submitting, submitted, held for
    /// review, approving, approved, or deleted. A rejected form is incomplete again.
    /// </summary>
    public class Form : AggregateRoot
    {
        private string _pageId;
        private Guid? _campaignId;
        private string _email;
        private string _userId;
        /// <summary>
        /// Becomes IncompleteForm once FormCreated is applied; only the Apply methods change it.
        /// </summary>
        private FormStatus _status;

        private Form()
        {
        }

        public Form(Guid id, string pageId, string token)
        {
            Id = id;
            // The token travels only on the event; the aggregate keeps no copy of it.
            ApplyChange(new FormCreated { PageId = pageId, Token = token });
        }

        public string PageId => _pageId;

        public FormStatus Status => _status;

        public void AssignToCampaign(Guid campaignId)
        {
            // Moving straight from one campaign to another raises a single FormAssignedToCampaign
            // and no unassign event.
            if (_campaignId == campaignId)
                return;
            ApplyChange(new FormAssignedToCampaign { CampaignId = campaignId });
        }

        public void UnassignFromCampaign()
        {
            if (_campaignId == null)
                return;
            // The event records the campaign being left, read before Apply clears it.
            ApplyChange(new FormUnassignedFromCampaign { CampaignId = _campaignId.Value });
        }

        public void ChangeContact(string email, string userId)
        {
            // E-mail and user id are compared together. If either differs, FormContactChanged is
            // raised and replaces both.
            if (_email == email && _userId == userId)
                return;
            ApplyChange(new FormContactChanged { Email = email, UserId = userId });
        }

        public void RemoveContact()
        {
            if (_email == null && _userId == null)
                return;
            ApplyChange(new FormContactRemoved());
        }

        /// <summary>
        /// A form still submitting may be handed in again: its last submission failed or never ended.
        /// </summary>
        public void Submit(Guid submissionId, string userId)
        {
            guard(FormStatus.IncompleteForm, FormStatus.Submitting);
            ApplyChange(new FormSubmitting { SubmissionId = submissionId, UserId = userId });
        }

        public void Submitted(Guid submissionId)
        {
            guard(FormStatus.Submitting);
            ApplyChange(new FormSubmitted { SubmissionId = submissionId });
        }

        public void PutOnHold()
        {
            guard(FormStatus.Submitted);
            ApplyChange(new FormPutOnHold());
        }

        public void ReleaseHold()
        {
            guard(FormStatus.Held);
            ApplyChange(new HoldOnFormReleased());
        }

        public void Approve(string userId)
        {
            // An already approving form passes this guard and raises FormApproving again.
            guard(FormStatus.Submitted, FormStatus.Held, FormStatus.Approving);
            // From Held, this raises HoldOnFormReleased, which sets Submitted, before
            // FormApproving, so the status goes Held, Submitted, Approving.
            if (_status == FormStatus.Held)
                ReleaseHold();
            ApplyChange(new FormApproving { UserId = userId });
        }

        public void Approved()
        {
            guard(FormStatus.Approving);
            ApplyChange(new FormApproved());
        }

        public void Reject(string userId, string comment)
        {
            guard(FormStatus.Submitted, FormStatus.Held);
            if (_status == FormStatus.Held)
                ReleaseHold();
            ApplyChange(new FormRejected { UserId = userId, Comment = comment });
        }

        public void Delete()
        {
            // There is no status guard: deletion works from any status, and repeats are ignored.
            if (_status == FormStatus.Deleted)
                return;
            ApplyChange(new FormDeleted());
        }

        private void guard(params FormStatus[] allowed)
        {
            // Array.IndexOf returns -1 for a status that is not listed. For example, Approve on an
            // incomplete form throws "Form … is IncompleteForm, not Submitted or Held or
            // Approving".
            if (Array.IndexOf(allowed, _status) < 0)
                throw new InvalidOperationException($"Form {Id} is {_status}, not {string.Join(" or ", allowed)}");
        }

        private void Apply(FormCreated e)
        {
            Id = e.AggregateId == Guid.Empty ? Id : e.AggregateId;
            _pageId = e.PageId;
            _status = FormStatus.IncompleteForm;
        }

        private void Apply(FormAssignedToCampaign e) => _campaignId = e.CampaignId;

        private void Apply(FormUnassignedFromCampaign e) => _campaignId = null;

        private void Apply(FormContactChanged e) => (_email, _userId) = (e.Email, e.UserId);

        private void Apply(FormContactRemoved e) => (_email, _userId) = (null, null);

        private void Apply(FormSubmitting e) => _status = FormStatus.Submitting;

        private void Apply(FormSubmitted e) => _status = FormStatus.Submitted;

        private void Apply(FormPutOnHold e) => _status = FormStatus.Held;

        private void Apply(HoldOnFormReleased e) => _status = FormStatus.Submitted;

        private void Apply(FormApproving e) => _status = FormStatus.Approving;

        private void Apply(FormApproved e) => _status = FormStatus.Approved;

        /// <summary>
        /// Rejection returns the form to IncompleteForm, from which Submit is allowed again.
        /// </summary>
        private void Apply(FormRejected e) => _status = FormStatus.IncompleteForm;

        private void Apply(FormDeleted e) => _status = FormStatus.Deleted;
    }
}
