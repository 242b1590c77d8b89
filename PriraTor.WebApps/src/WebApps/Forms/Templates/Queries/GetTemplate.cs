/*
 * A MediatR query for one template of a page, answered by passing the page id and template id
 * straight to ITemplateService.Get. With FilesystemTemplateService a missing template.xml yields
 * null rather than an error, so callers must check the result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace PriraTor.WebApps.Forms.Templates.Queries
{
    /// <summary>
    /// A template of the page; null when there is none.
    /// </summary>
    public class GetTemplate : IRequest<ITemplate>
    {
        public GetTemplate(string pageId, Guid templateId)
        {
            PageId = pageId;
            TemplateId = templateId;
        }

        public string PageId { get; }
        public Guid TemplateId { get; }
    }

    public class GetTemplateHandler : IRequestHandler<GetTemplate, ITemplate>
    {
        private readonly ITemplateService _templates;

        public GetTemplateHandler(ITemplateService templates)
        {
            _templates = templates;
        }

        public Task<ITemplate> Handle(GetTemplate request, CancellationToken cancellationToken) =>
            _templates.Get(request.PageId, request.TemplateId, cancellationToken);
    }
}
