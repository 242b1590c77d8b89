/*
 * MediatR requests that create, overwrite and delete a page's templates, served by one handler
 * class that passes their fields to ITemplateService. Only the update reads other state: it loads
 * the session by id and stores that session's metadata as the template's values, so the session
 * must exist before UpdateTemplate is sent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using PriraTor.WebApps.Forms.Sessions;

namespace PriraTor.WebApps.Forms.Templates.Commands
{
    /// <summary>
    /// A new template of the page without values; the result is its id.
    /// </summary>
    public class CreateEmptyTemplate : IRequest<Guid>
    {
        public CreateEmptyTemplate(string pageId, string name)
        {
            PageId = pageId;
            Name = name;
        }

        public string PageId { get; }
        public string Name { get; }
    }

    /// <summary>
    /// Keeps what the session holds as the values of the template.
    /// </summary>
    public class UpdateTemplate : IRequest
    {
        public UpdateTemplate(string pageId, Guid sessionId, Guid templateId)
        {
            PageId = pageId;
            SessionId = sessionId;
            TemplateId = templateId;
        }

        public string PageId { get; }
        public Guid SessionId { get; }
        public Guid TemplateId { get; }
    }

    public class DeleteTemplate : IRequest
    {
        public DeleteTemplate(string pageId, Guid templateId)
        {
            PageId = pageId;
            TemplateId = templateId;
        }

        public string PageId { get; }
        public Guid TemplateId { get; }
    }

    public class TemplateCommandHandlers :
        IRequestHandler<CreateEmptyTemplate, Guid>,
        IRequestHandler<UpdateTemplate, Unit>,
        IRequestHandler<DeleteTemplate, Unit>
    {
        private readonly ITemplateService _templates;
        private readonly ISessionService _sessions;

        public TemplateCommandHandlers(ITemplateService templates, ISessionService sessions)
        {
            _templates = templates;
            _sessions = sessions;
        }

        /// <summary>
        /// Passes null as the user, which ITemplateService.Create takes as a template of the page
        /// rather than of an account. The new template starts with an empty metadata collection.
        /// </summary>
        public Task<Guid> Handle(CreateEmptyTemplate request, CancellationToken cancellationToken) =>
            _templates.Create(request.PageId, request.Name, null, cancellationToken);

        public async Task<Unit> Handle(UpdateTemplate request, CancellationToken cancellationToken)
        {
            // A missing session throws here, before the template service is called, so a stale
            // session id leaves the template unchanged.
            var session = await _sessions.GetSession(request.SessionId, cancellationToken)
                          ?? throw new InvalidOperationException($"Session {request.SessionId} does not exist");
            await _templates.Update(request.PageId, request.TemplateId, session.Metadata, cancellationToken);
            return Unit.Value;
        }

        public async Task<Unit> Handle(DeleteTemplate request, CancellationToken cancellationToken)
        {
            // Whether a missing template is an error is up to the service.
            // FilesystemTemplateService does nothing when the template's folder is absent.
            await _templates.Delete(request.PageId, request.TemplateId, cancellationToken);
            return Unit.Value;
        }
    }
}
