/*
 * Creates an empty template on the given page, named from the payload, and then reads it back by
 * its new id. The returned summary therefore reports the stored id and name. Both steps go through
 * the mediator, in that order.
 */
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Forms.Templates;
using PriraTor.WebApps.Forms.Templates.Commands;
using PriraTor.WebApps.Forms.Templates.Queries;
using WelroMex.API.Pages.Forms.Models;
using MediatR;
using Serilog;

namespace WelroMex.API.Pages.Forms.Requests.Handlers
{
    public class CreateTemplateHandler : IRequestHandler<CreateTemplateRequest, TemplateSummary>
    {
        private readonly IMediator _mediator;
        private readonly ILogger _logger = Log.ForContext<CreateTemplateHandler>();

        public CreateTemplateHandler(
            IMediator mediator
        )
        {
            _mediator = mediator;
        }
        
        public async Task<TemplateSummary> Handle(
            CreateTemplateRequest message, 
            CancellationToken cancellationToken
        )
        {
            _logger.Debug("Request to create template {Name} on {PageId}", message.Payload, message.PageId);
            var templateId = await createEmptyTemplate(message);
            var template = await getTemplate(message.PageId, templateId);
            // The Guid id is returned as its default string form, the hyphenated D format.
            return new TemplateSummary
            {
                Id = template.Id.ToString(),
                Name = template.Name
            };
        }

        private async Task<ITemplate> getTemplate(string pageId, System.Guid templateId)
        { 
            return await _mediator.Send(new GetTemplate(pageId, templateId));
        }

        private async Task<System.Guid> createEmptyTemplate(CreateTemplateRequest message)
        {
            // Only the payload's Name is used; the command answers with the new template's Guid.
            return await _mediator.Send(new CreateEmptyTemplate(message.PageId, message.Payload.Name));
        }
    }
}
