/*
 * Carries the route's instance id to the enable handler. Its Unit response means no data comes
 * back.
 */
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests
{
    public class EnableInstanceRequest : IRequest<Unit>
    {
        public EnableInstanceRequest(string instanceId)
        {
            InstanceId = instanceId;
        }

        public string InstanceId { get; }
    }
}
