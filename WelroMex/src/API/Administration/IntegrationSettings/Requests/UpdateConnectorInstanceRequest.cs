/*
 * MediatR message carrying changes to an existing connector instance. The handler replies with the
 * integration instance.
 */
using PriraTor.WebApps.Integrations.EIS;
using MediatR;
using WelroMex.API.Administration.IntegrationSettings.Models;

namespace WelroMex.API.Administration.IntegrationSettings.Requests
{
    public class UpdateConnectorInstanceRequest : IRequest<IIntegrationInstance>
    {
       public ConnectorInstance ConnectorInstance { get; }

        public UpdateConnectorInstanceRequest(ConnectorInstance connectorInstance)
        {
            ConnectorInstance = connectorInstance;
        }
    }
}
