/*
 * MediatR message carrying a connector configuration to save. The handler replies with a
 * configuration object.
 */
using MediatR;
using WelroMex.API.Administration.IntegrationSettings.Models;

namespace WelroMex.API.Administration.IntegrationSettings.Requests
{
    public class SetConnectorsConfigurationRequest : IRequest<ConnectorsConfiguration>
    {
        public ConnectorsConfiguration ConnectorsConfiguration { get; }

        public SetConnectorsConfigurationRequest(ConnectorsConfiguration connectorsConfiguration)
        {
            ConnectorsConfiguration = connectorsConfiguration;
        }
    }
}
