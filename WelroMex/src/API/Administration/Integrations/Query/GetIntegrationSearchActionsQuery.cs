/*
 * Pairs a request holding an instance ID with a handler that asks the integration service for that
 * instance's search actions, forwarding the cancellation token. MediatR connects the controller's
 * Send call to this handler by request type.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Integrations.EIS;
using MediatR;

/**
 * Fetches the list of actions for searching.
 *
 * Example request
 * GET /administration/integrations/instances/my_feature_integration/search/actions
 */
namespace WelroMex.API.Administration.Integrations.Query
{
    public class GetIntegrationSearchActionsQuery : IRequest<ActionInfo[]>
    {
        public string IntegrationId { get; }
    
        public GetIntegrationSearchActionsQuery(string integrationId)
        {
            IntegrationId = integrationId;
        }
    }

    public class GetIntegrationSearchActionsQueryHandler : IRequestHandler<GetIntegrationSearchActionsQuery, ActionInfo[]>
    {
        private readonly IIntegrationService _integrations;

        public GetIntegrationSearchActionsQueryHandler(IIntegrationService integrations)
        {
            _integrations = integrations;
        }

        public async Task<ActionInfo[]> Handle(GetIntegrationSearchActionsQuery request, CancellationToken cancellationToken)
        {
            // ToArray materializes the result, so serialization never re-enumerates the service's
            // sequence. An empty sequence yields an empty array.
            return (await _integrations.GetSearchActions(request.IntegrationId, cancellationToken)).ToArray();
        }
    }
}
