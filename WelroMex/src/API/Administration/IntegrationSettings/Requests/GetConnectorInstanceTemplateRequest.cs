/*
 * MediatR message that asks for the template of one connector instance, found by its id.
 */
using MediatR;
using WelroMex.API.Administration.Integrations.Models;

namespace WelroMex.API.Administration.IntegrationSettings.Requests
{
    public class GetConnectorInstanceTemplateRequest : IRequest<ConnectorInstanceModel>
    {
    
        public string ConnectorInstanceId { get; }

        public GetConnectorInstanceTemplateRequest(string connectorInstanceId)
        {
            ConnectorInstanceId = connectorInstanceId;
        }
    }
}
