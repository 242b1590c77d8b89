/*
 * Carries a page id and a creation payload through MediatR to the handler that creates a template
 * and answers with its TemplateSummary.
 */
using WelroMex.API.Pages.Forms.Models;
using MediatR;

namespace WelroMex.API.Pages.Forms.Requests
{
    public class CreateTemplateRequest : IRequest<TemplateSummary>
    {
        public CreateTemplateRequest(string pageId, CreateTemplatePayload payload)
        {
            PageId = pageId;
            Payload = payload;
        }
        
        public string PageId { get; }
        public CreateTemplatePayload Payload { get; }
    }
}
