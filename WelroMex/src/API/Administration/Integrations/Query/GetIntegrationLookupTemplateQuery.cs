/*
 * Answers lookup template requests. The handler passes the instance ID, action ID and cancellation
 * token to the integration service and repackages the result. The query is immutable once built,
 * and the handler keeps only the injected service, with no per-request state.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Integrations.Models;
using PriraTor.WebApps.Integrations.EIS;
using MediatR;

/**
 * Fetches the lookup template used for the lookup details.
 *
 * Example request
 * GET /administration/integrations/instances/my_feature_integration/lookup/template
 */
namespace WelroMex.API.Administration.Integrations.Query
{
    public class GetIntegrationLookupTemplateQuery : IRequest<IntegrationLookupTemplate>
    {
        public string IntegrationId { get; }
        public string ActionId { get; }
    
        public GetIntegrationLookupTemplateQuery(string integrationId, string actionId)
        {
            IntegrationId = integrationId;
            ActionId = actionId;
        }
    }

    public class GetIntegrationLookupTemplateQueryHandler : IRequestHandler<GetIntegrationLookupTemplateQuery, IntegrationLookupTemplate>
    {
        private readonly IIntegrationService _integrations;

        public GetIntegrationLookupTemplateQueryHandler(IIntegrationService integrations)
        {
            _integrations = integrations;
        }

        public async Task<IntegrationLookupTemplate> Handle(GetIntegrationLookupTemplateQuery request, CancellationToken cancellationToken)
        {
            var template = await _integrations.GetLookupTemplate(request.IntegrationId, request.ActionId, cancellationToken);
            // IntegrationId is read from the returned template's Instance rather than echoed from
            // the request. Template is assigned as the same sequence reference without copying,
            // and a null template or Instance throws here.
            return new IntegrationLookupTemplate
            {
                IntegrationId = template.Instance.Id,
                Template = template.Template
            };
        }
    }
}
