using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace PriraTor.WebApps.Forms.Sessions.Commands
{
    /// <summary>
    /// A new session of the page holding the values of the template, for editing the template; the
    /// result is its id.
    /// </summary>
    public class CreateSessionCommand : IRequest<Guid>
    {
        public CreateSessionCommand(string pageId, Guid templateId)
        {
            PageId = pageId;
            TemplateId = templateId;
        }

        public string PageId { get; }
        public Guid TemplateId { get; }
    }

    public class CreateSessionCommandHandler : IRequestHandler<CreateSessionCommand, Guid>
    {
        private readonly ISessionService _sessions;

        public CreateSessionCommandHandler(ISessionService sessions)
        {
            _sessions = sessions;
        }

        public Task<Guid> Handle(CreateSessionCommand request, CancellationToken cancellationToken) =>
            _sessions.CreateNew(request.PageId, cancellationToken, request.TemplateId);
    }
}
