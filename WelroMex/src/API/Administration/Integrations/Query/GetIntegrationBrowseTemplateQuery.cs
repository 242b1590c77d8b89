/*
 * Answers a browse template request by calling the integration service with the instance ID,
 * action ID and cancellation token, then keeping only the template's settings. Both IDs are fixed
 * in the query's constructor and read-only afterwards, so the handler sees exactly what the
 * controller received.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Integrations.Models;
using PriraTor.WebApps.Integrations.EIS;
using MediatR;

/**
 * Fetches the browse template used for browsing.
 *
 * Example request
 * GET /administration/integrations/instances/my_feature_integration/browse/template
 */
namespace WelroMex.API.Administration.Integrations.Query
{
    public class GetIntegrationBrowseTemplateQuery : IRequest<IntegrationBrowseTemplate>
    {
        public string IntegrationId { get; }
        public string ActionId { get; }
    
        public GetIntegrationBrowseTemplateQuery(string integrationId, string actionId)
        {
            IntegrationId = integrationId;
            ActionId = actionId;
        }
    }

    public class GetIntegrationBrowseTemplateQueryHandler : IRequestHandler<GetIntegrationBrowseTemplateQuery, IntegrationBrowseTemplate>
    {
        private readonly IIntegrationService _integrations;

        public GetIntegrationBrowseTemplateQueryHandler(IIntegrationService integrations)
        {
            _integrations = integrations;
        }

        public async Task<IntegrationBrowseTemplate> Handle(GetIntegrationBrowseTemplateQuery request, CancellationToken cancellationToken)
        {
            var template = await _integrations.GetBrowseTemplate(request.IntegrationId, request.ActionId, cancellationToken);
            // ToArray materializes the setting list. The service must return a non-null result
            // with a non-null Template, otherwise this line throws.
            return new IntegrationBrowseTemplate
            {
                Template = template.Template.ToArray()
            };
        }
    }
}
