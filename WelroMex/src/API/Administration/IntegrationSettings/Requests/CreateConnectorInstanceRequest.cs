/*
 * MediatR message that asks for a connector instance to be created. The handler replies with the
 * resulting integration instance.
 */
using PriraTor.WebApps.Integrations.EIS;
using MediatR;
using WelroMex.API.Administration.IntegrationSettings.Models;

namespace WelroMex.API.Administration.IntegrationSettings.Requests
{
    public class CreateConnectorInstanceRequest : IRequest<IIntegrationInstance>
    {

        public ConnectorInstance ConnectorInstance { get;  }
        


        public CreateConnectorInstanceRequest(ConnectorInstance connectorInstance)
        {
            ConnectorInstance = connectorInstance;
        }
    }
}
