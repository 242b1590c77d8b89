/*
 * Pairs a request holding an instance ID with a handler that asks the integration service for that
 * instance's upload actions, forwarding the cancellation token. MediatR connects the controller's
 * Send call to this handler by request type.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Integrations.EIS;
using MediatR;

/**
 * Fetches the list of actions for uploading.
 *
 * Example request
 * GET /administration/integrations/instances/my_feature_integration/upload/actions
 */
namespace WelroMex.API.Administration.Integrations.Query
{
    public class GetIntegrationUploadActionsQuery : IRequest<ActionInfo[]>
    {
        public string IntegrationId { get; }
    
        public GetIntegrationUploadActionsQuery(string integrationId)
        {
            IntegrationId = integrationId;
        }
    }

    public class GetIntegrationUploadActionsQueryHandler : IRequestHandler<GetIntegrationUploadActionsQuery, ActionInfo[]>
    {
        private readonly IIntegrationService _integrations;

        public GetIntegrationUploadActionsQueryHandler(IIntegrationService integrations)
        {
            _integrations = integrations;
        }

        public async Task<ActionInfo[]> Handle(GetIntegrationUploadActionsQuery request, CancellationToken cancellationToken)
        {
            // ToArray copies the sequence into the array the endpoint returns. An empty sequence
            // gives an empty array.
            return (await _integrations.GetUploadActions(request.IntegrationId, cancellationToken)).ToArray();
        }
    }
}
