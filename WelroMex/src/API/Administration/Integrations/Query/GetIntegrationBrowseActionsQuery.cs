/*
 * Pairs a MediatR request carrying an instance ID with the handler that answers it by asking the
 * integration service for that instance's browse actions. The controller sends the request, and
 * MediatR resolves this handler by request type, with the service injected. MediatR passes the
 * cancellation token through to the service call. The handler copies the returned sequence into an
 * array, so the response is a fixed snapshot and an empty sequence yields an empty array.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.IntegrationServices.Client;
using WelroMex.API.Administration.Integrations.Models;
using PriraTor.WebApps.Integrations.EIS;
using MediatR;

/**
 * Fetches the list of actions for browsing.
 *
 * Example request
 * GET /administration/integrations/instances/my_feature_integration/browse/actions
 */
namespace WelroMex.API.Administration.Integrations.Query
{
    public class GetIntegrationBrowseActionsQuery : IRequest<ActionInfo[]>
    {
        public string IntegrationId { get; }
    
        public GetIntegrationBrowseActionsQuery(string integrationId)
        {
            IntegrationId = integrationId;
        }
    }

    public class GetIntegrationBrowseActionsQueryHandler : IRequestHandler<GetIntegrationBrowseActionsQuery, ActionInfo[]>
    {
        private readonly IIntegrationService _integrations;

        public GetIntegrationBrowseActionsQueryHandler(IIntegrationService integrations)
        {
            _integrations = integrations;
        }

        public async Task<ActionInfo[]> Handle(GetIntegrationBrowseActionsQuery request, CancellationToken cancellationToken)
        {
            return (await _integrations.GetBrowseActions(request.IntegrationId, cancellationToken)).ToArray();
        }
    }
}
