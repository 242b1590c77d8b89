/*
 * Pairs a request holding an instance ID with a handler that returns that instance's lookup
 * actions from the integration service. MediatR routes the request from the controller to this
 * handler by its request type, and the injected service does the actual retrieval.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Integrations.EIS;
using MediatR;

/**
 * Fetches the list of actions for lookup.
 *
 * Example request
 * GET /administration/integrations/instances/my_feature_integration/lookup/actions
 */
namespace WelroMex.API.Administration.Integrations.Query
{
    public class GetIntegrationLookupActionsQuery : IRequest<ActionInfo[]>
    {
        public string IntegrationId { get; }
    
        public GetIntegrationLookupActionsQuery(string integrationId)
        {
            IntegrationId = integrationId;
        }
    }

    public class GetIntegrationLookupActionsQueryHandler : IRequestHandler<GetIntegrationLookupActionsQuery, ActionInfo[]>
    {
        private readonly IIntegrationService _integrations;

        public GetIntegrationLookupActionsQueryHandler(IIntegrationService integrations)
        {
            _integrations = integrations;
        }

        public async Task<ActionInfo[]> Handle(GetIntegrationLookupActionsQuery request, CancellationToken cancellationToken)
        {
            // ToArray copies the service's sequence into a finished array. An empty sequence gives
            // an empty array, and a null one throws ArgumentNullException.
            return (await _integrations.GetLookupActions(request.IntegrationId, cancellationToken)).ToArray();
        }
    }
}
