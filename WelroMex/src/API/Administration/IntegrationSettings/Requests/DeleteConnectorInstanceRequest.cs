/*
 * MediatR message naming, by id, the connector instance to delete; the handler replies with a
 * bool.
 */
using MediatR;

namespace WelroMex.API.Administration.IntegrationSettings.Requests
{
    public class DeleteConnectorInstanceRequest : IRequest<bool>
    {
        public string ConnectorInstanceId { get; }


        public DeleteConnectorInstanceRequest(string connectorInstanceId)
        {
            ConnectorInstanceId = connectorInstanceId;
        }
    }
}
