/*
 * Answers search template requests by passing the instance ID, the possibly null action ID and the
 * cancellation token to the integration service. The handler then reshapes the result into an
 * IntegrationSearchTemplate.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Integrations.Models;
using PriraTor.WebApps.Integrations.EIS;
using MediatR;

namespace WelroMex.API.Administration.Integrations.Query
{
    public class GetIntegrationSearchTemplateQuery : IRequest<IntegrationSearchTemplate>
    {
        public string IntegrationId { get; }
        public string ActionId { get; }
    
        public GetIntegrationSearchTemplateQuery(string integrationId, string actionId)
        {
            IntegrationId = integrationId;
            ActionId = actionId;
        }
    }

    public class GetIntegrationSearchTemplateQueryHandler : IRequestHandler<GetIntegrationSearchTemplateQuery, IntegrationSearchTemplate>
    {
        private readonly IIntegrationService _integrations;

        public GetIntegrationSearchTemplateQueryHandler(IIntegrationService integrations)
        {
            _integrations = integrations;
        }

        public async Task<IntegrationSearchTemplate> Handle(GetIntegrationSearchTemplateQuery request, CancellationToken cancellationToken)
        {
            var template = await _integrations.GetSearchTemplate(request.IntegrationId, request.ActionId, cancellationToken);
            // The returned ID comes from the service's Instance, not from the request. Template
            // keeps the service's sequence without copying, and a null template or Instance
            // throws.
            return new IntegrationSearchTemplate
            {
                IntegrationId = template.Instance.Id,
                Template = template.Template
            };
        }
    }
}
