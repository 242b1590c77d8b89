/*
 * Carries the route's instance id to the disable handler. Its Unit response means no data comes
 * back.
 */
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests
{
    public class DisableInstanceRequest : IRequest<Unit>
    {
        public DisableInstanceRequest(string instanceId)
        {
            InstanceId = instanceId;
        }

        public string InstanceId { get; }
    }
}
