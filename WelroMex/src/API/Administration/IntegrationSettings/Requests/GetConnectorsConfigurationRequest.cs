/*
 * Empty MediatR message requesting the current connector configuration.
 */
using MediatR;
using WelroMex.API.Administration.IntegrationSettings.Models;

namespace WelroMex.API.Administration.IntegrationSettings.Requests
{
    public class GetConnectorsConfigurationRequest : IRequest<ConnectorsConfiguration>
    {
    }
}
