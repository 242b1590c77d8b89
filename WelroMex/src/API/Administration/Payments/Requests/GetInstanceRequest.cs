/*
 * Asks for one instance's configuration by id, kept as the raw route string. A validator applies
 * the project's Guid rule to it.
 */
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests
{
    public class GetInstanceRequest : IRequest<InstanceConfigurationModel>
    {
        public GetInstanceRequest(string instanceId)
        {
            InstanceId = instanceId;
        }

        public string InstanceId { get; }
    }
}
