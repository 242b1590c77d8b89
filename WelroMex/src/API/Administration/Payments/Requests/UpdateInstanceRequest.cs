/*
 * Pairs the route's instance id with the body model for an update. The response type is Unit, so
 * no instance data comes back.
 */
using WelroMex.API.Administration.Payments.Models;
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests
{
    public class UpdateInstanceRequest : IRequest<Unit>
    {
        public UpdateInstanceRequest(string instanceId, UpdateInstanceModel instance)
        {
            InstanceId = instanceId;
            Instance = instance;
        }

        public string InstanceId { get; }
        public UpdateInstanceModel Instance { get; }
    }
}
