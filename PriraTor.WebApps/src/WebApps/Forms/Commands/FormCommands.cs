using System;
using MediatR;
using PriraTor.WebApps.Forms.Domain.Entities;
using PriraTor.WebApps.Forms.Queries;

namespace PriraTor.WebApps.Forms.Commands
{
    /// <summary>
    /// Creates a form on a page, in the campaign when one is given, with the e-mail address as its
    /// contact when one is given.
    /// </summary>
    public class CreateFormCommand : IRequest<Id<Form>>
    {
        public CreateFormCommand(string pageId, Guid? campaignId = null)
        {
            PageId = pageId;
            CampaignId = campaignId;
        }

        public string PageId { get; }
        public Guid? CampaignId { get; }
        public string Email { get; set; }
    }

    public class AssignFormToCampaignCommand : IRequest
    {
        public AssignFormToCampaignCommand(Guid formId, Guid campaignId)
        {
            FormId = formId;
            CampaignId = campaignId;
        }

        public Guid FormId { get; }
        public Guid CampaignId { get; }
    }

    public class UnassignFormFromCampaignCommand : IRequest
    {
        public UnassignFormFromCampaignCommand(Guid formId)
        {
            FormId = formId;
        }

        public Guid FormId { get; }
    }

    /// <summary>
    /// Sets who hears about the form: an outside e-mail address or a user of the site.
    /// </summary>
    public class AssignFormContactCommand : IRequest
    {
        private AssignFormContactCommand(Guid formId, string email, string userId)
        {
            FormId = formId;
            Email = email;
            UserId = userId;
        }

        public Guid FormId { get; }
        public string Email { get; }
        public string UserId { get; }

        public static AssignFormContactCommand FromExternal(Guid formId, string email) => new AssignFormContactCommand(formId, email, null);

        public static AssignFormContactCommand FromInternal(Guid formId, string userId) => new AssignFormContactCommand(formId, null, userId);
    }

    /// <summary>
    /// Hands the form in; the result is the id of its submission.
    /// </summary>
    public class SubmitFormCommand : IRequest<Guid>
    {
        public SubmitFormCommand(Guid formId, string userId)
        {
            FormId = formId;
            UserId = userId;
        }

        public Guid FormId { get; }
        public string UserId { get; }
    }

    public class ApproveFormCommand : IRequest
    {
        public ApproveFormCommand(Guid formId, string userId)
        {
            FormId = formId;
            UserId = userId;
        }

        public Guid FormId { get; }
        public string UserId { get; }
    }

    public class RejectFormCommand : IRequest
    {
        public RejectFormCommand(Guid formId, string userId)
        {
            FormId = formId;
            UserId = userId;
        }

        public Guid FormId { get; }
        public string UserId { get; }
        public string Comment { get; set; }
    }

    public class DeleteFormCommand : IRequest
    {
        public DeleteFormCommand(Guid formId)
        {
            FormId = formId;
        }

        public Guid FormId { get; }
    }
}
