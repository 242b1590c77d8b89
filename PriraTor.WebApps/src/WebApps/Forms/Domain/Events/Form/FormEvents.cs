using System;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Forms.Domain.Events.Form
{
    /// <summary>
    /// A new form on a page, with the token its user opens it again with.
    /// </summary>
    public class FormCreated : DomainEvent
    {
        public string PageId { get; set; }

        public string Token { get; set; }
    }

    /// <summary>
    /// The form's contact: an e-mail address (external) or a user id (internal).
    /// </summary>
    public class FormContactChanged : DomainEvent
    {
        public string Email { get; set; }

        public string UserId { get; set; }
    }

    public class FormContactRemoved : DomainEvent
    {
    }

    public class FormAssignedToCampaign : DomainEvent
    {
        public Guid CampaignId { get; set; }
    }

    public class FormUnassignedFromCampaign : DomainEvent
    {
        public Guid CampaignId { get; set; }
    }

    /// <summary>
    /// The form was handed in; <see cref="SubmissionId"/> carries it through its submission.
    /// </summary>
    public class FormSubmitting : DomainEvent
    {
        public Guid SubmissionId { get; set; }

        public string UserId { get; set; }
    }

    public class FormSubmitted : DomainEvent
    {
        public Guid SubmissionId { get; set; }
    }

    /// <summary>
    /// The submitted form waits for a manager to approve or reject it.
    /// </summary>
    public class FormPutOnHold : DomainEvent
    {
    }

    public class HoldOnFormReleased : DomainEvent
    {
    }

    /// <summary>
    /// A manager sent the form back to its user, who may change and submit it again.
    /// </summary>
    public class FormRejected : DomainEvent
    {
        public string UserId { get; set; }

        public string Comment { get; set; }
    }

    public class FormApproving : DomainEvent
    {
        public string UserId { get; set; }
    }

    public class FormApproved : DomainEvent
    {
    }

    public class FormDeleted : DomainEvent
    {
    }
}
