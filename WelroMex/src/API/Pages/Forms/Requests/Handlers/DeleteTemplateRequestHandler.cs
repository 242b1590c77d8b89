/*
 * Turns a delete-template request into a template delete command. The template id arrives as text
 * and is parsed to a Guid, then a command with the page id and the parsed id is sent through the
 * mediator. The handler checks no permissions itself and returns Unit once the command completes.
 */
using MediatR;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;
using _TemplatesCommands = PriraTor.WebApps.Forms.Templates.Commands;

namespace WelroMex.API.Pages.Forms.Requests.Handlers
{
    public class DeleteTemplateRequestHandler : IRequestHandler<DeleteTemplateRequest, Unit>
    {
        private readonly IMediator _mediator;
        private readonly ILogger _logger;

        public DeleteTemplateRequestHandler(IMediator mediator, ILogger logger)
        {
            _mediator = mediator;
            _logger = logger;
        }

        public async Task<Unit> Handle(DeleteTemplateRequest message, CancellationToken cancellationToken)
        {
            var templateId = Guid.Empty;

            // A null, empty or malformed id fails the parse, so the request stops here and no
            // delete command is sent.
            if (!Guid.TryParse(message.TemplateId, out templateId))
            {
                throw new InvalidOperationException("Invalid template");
            }

            // remove template
            await _mediator.Send(new _TemplatesCommands.DeleteTemplate(
                message.PageId,
                templateId),
                cancellationToken);

            return Unit.Value;
        }
    }
}
