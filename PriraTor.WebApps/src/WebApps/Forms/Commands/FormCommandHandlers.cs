/*
 * Handles the form and campaign commands that arrive through MediatR, all against one event
 * repository. A creating handler builds a new aggregate, adds it and commits. Every other handler
 * loads the aggregate by id, calls one domain method and commits the unit of work. A missing
 * aggregate throws InvalidOperationException before the commit, and so do the domain methods' own
 * status guards, so a refused command reaches no commit. Creation and submission return the new
 * id; the other handlers return Unit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.Forms.Domain.Entities;
using PriraTor.WebApps.Generation;
using Serilog;
using DomainForm = PriraTor.WebApps.Forms.Domain.Form;
using DomainSubmission = PriraTor.WebApps.Forms.Domain.Submission;
using Form = PriraTor.WebApps.Forms.Queries.Form;

namespace PriraTor.WebApps.Forms.Commands
{
    /// <summary>
    /// Changes forms through the forms event store; each command is stored and published on its own.
    /// </summary>
    public class FormCommandHandlers :
        IRequestHandler<CreateFormCommand, Id<Form>>,
        IRequestHandler<AssignFormToCampaignCommand, Unit>,
        IRequestHandler<UnassignFormFromCampaignCommand, Unit>,
        IRequestHandler<AssignFormContactCommand, Unit>,
        IRequestHandler<SubmitFormCommand, Guid>,
        IRequestHandler<ApproveFormCommand, Unit>,
        IRequestHandler<RejectFormCommand, Unit>,
        IRequestHandler<DeleteFormCommand, Unit>
    {
        /// <summary>
        /// New aggregates are added to this repository, and every handler commits through its
        /// UnitOfWork.
        /// </summary>
        private readonly IRepository<IDomainEvent> _repository;
        /// <summary>
        /// Supplies the token carried by each new form's FormCreated event.
        /// </summary>
        private readonly TokenGenerator _tokens;
        private readonly ILogger _logger = Log.ForContext<FormCommandHandlers>();

        public FormCommandHandlers(IRepository<IDomainEvent> repository, TokenGenerator tokens)
        {
            _repository = repository;
            _tokens = tokens;
        }

        public async Task<Id<Form>> Handle(CreateFormCommand request, CancellationToken cancellationToken)
        {
            // A fresh Guid becomes the form id and a new token is generated for each form, so two
            // identical commands create two distinct forms.
            var form = new DomainForm(Guid.NewGuid(), request.PageId, _tokens.Generate());
            if (request.CampaignId.HasValue)
                form.AssignToCampaign(request.CampaignId.Value);
            // A blank or whitespace-only e-mail adds no contact; a real address becomes an
            // external contact with no user id.
            if (!string.IsNullOrWhiteSpace(request.Email))
                form.ChangeContact(request.Email, null);

            _repository.Add(form);
            await _repository.UnitOfWork.Commit(cancellationToken);
            _logger.Debug("Created form {formId} on page {pageId}", form.Id, request.PageId);
            // The Guid converts implicitly to Id<Form>, where Form is the query type aliased above
            // and the aggregate is DomainForm.
            return form.Id;
        }

        public Task<Unit> Handle(AssignFormToCampaignCommand request, CancellationToken cancellationToken) =>
            change(request.FormId, form => form.AssignToCampaign(request.CampaignId), cancellationToken);

        public Task<Unit> Handle(UnassignFormFromCampaignCommand request, CancellationToken cancellationToken) =>
            change(request.FormId, form => form.UnassignFromCampaign(), cancellationToken);

        public Task<Unit> Handle(AssignFormContactCommand request, CancellationToken cancellationToken) =>
            change(request.FormId, form => form.ChangeContact(request.Email, request.UserId), cancellationToken);

        public async Task<Guid> Handle(SubmitFormCommand request, CancellationToken cancellationToken)
        {
            // Throws when the form does not exist; the new submission takes the form's id and page
            // id.
            var form = get(request.FormId);
            var submission = new DomainSubmission(Guid.NewGuid(), form.Id, form.PageId, request.UserId);
            // Throws before the submission is added when the form's status is neither
            // IncompleteForm nor Submitting.
            form.Submit(submission.Id, request.UserId);

            _repository.Add(submission);
            // This is the only handler that also passes an id to Commit: the submission's.
            await _repository.UnitOfWork.Commit(cancellationToken, submission.Id);
            _logger.Debug("Form {formId} handed in as submission {submissionId}", form.Id, submission.Id);
            return submission.Id;
        }

        public Task<Unit> Handle(ApproveFormCommand request, CancellationToken cancellationToken) =>
            change(request.FormId, form => form.Approve(request.UserId), cancellationToken);

        public Task<Unit> Handle(RejectFormCommand request, CancellationToken cancellationToken) =>
            change(request.FormId, form => form.Reject(request.UserId, request.Comment), cancellationToken);

        public Task<Unit> Handle(DeleteFormCommand request, CancellationToken cancellationToken) =>
            change(request.FormId, form => form.Delete(), cancellationToken);

        /// <summary>
        /// The lookup used by every form command after creation; a null from the repository becomes
        /// an InvalidOperationException naming the id.
        /// </summary>
        private DomainForm get(Guid formId) =>
            _repository.Get<DomainForm>(formId) ?? throw new InvalidOperationException($"Form {formId} does not exist");

        /// <summary>
        /// The delegate parameter is also named change and hides this method inside its body, so
        /// the call below runs the passed action on the loaded form and does not recurse.
        /// </summary>
        private async Task<Unit> change(Guid formId, Action<DomainForm> change, CancellationToken cancellationToken)
        {
            change(get(formId));
            await _repository.UnitOfWork.Commit(cancellationToken);
            return Unit.Value;
        }
    }

    public class CampaignCommandHandlers :
        IRequestHandler<CreateCampaignCommand, Guid>,
        IRequestHandler<ChangeCampaignNameCommand, Unit>,
        IRequestHandler<ChangeCampaignExpiryCommand, Unit>,
        IRequestHandler<DontExpireCampaignCommand, Unit>,
        IRequestHandler<CloseCampaignCommand, Unit>,
        IRequestHandler<OpenCampaignCommand, Unit>
    {
        private readonly IRepository<IDomainEvent> _repository;

        public CampaignCommandHandlers(IRepository<IDomainEvent> repository)
        {
            _repository = repository;
        }

        public async Task<Guid> Handle(CreateCampaignCommand request, CancellationToken cancellationToken)
        {
            // The campaign id is a fresh Guid; a non-null expiry makes the aggregate raise
            // CampaignExpirySet after CampaignCreated.
            var campaign = new Domain.Campaign(Guid.NewGuid(), request.PageId, request.Name, request.Expiry);
            _repository.Add(campaign);
            await _repository.UnitOfWork.Commit(cancellationToken);
            return campaign.Id;
        }

        public Task<Unit> Handle(ChangeCampaignNameCommand request, CancellationToken cancellationToken) =>
            change(request.CampaignId, campaign => campaign.Rename(request.Name), cancellationToken);

        public Task<Unit> Handle(ChangeCampaignExpiryCommand request, CancellationToken cancellationToken) =>
            change(request.CampaignId, campaign => campaign.SetExpiry(request.Expiry), cancellationToken);

        public Task<Unit> Handle(DontExpireCampaignCommand request, CancellationToken cancellationToken) =>
            change(request.CampaignId, campaign => campaign.RemoveExpiry(), cancellationToken);

        public Task<Unit> Handle(CloseCampaignCommand request, CancellationToken cancellationToken) =>
            change(request.CampaignId, campaign => campaign.Close(), cancellationToken);

        public Task<Unit> Handle(OpenCampaignCommand request, CancellationToken cancellationToken) =>
            change(request.CampaignId, campaign => campaign.Open(), cancellationToken);

        /// <summary>
        /// Loads, changes and commits in the same order as the form handlers, and here too the
        /// delegate parameter hides the method name.
        /// </summary>
        private async Task<Unit> change(Guid campaignId, Action<Domain.Campaign> change, CancellationToken cancellationToken)
        {
            // A missing campaign throws here, before the change or the commit runs.
            var campaign = _repository.Get<Domain.Campaign>(campaignId) ?? throw new InvalidOperationException($"Campaign {campaignId} does not exist");
            change(campaign);
            await _repository.UnitOfWork.Commit(cancellationToken);
            return Unit.Value;
        }
    }
}
