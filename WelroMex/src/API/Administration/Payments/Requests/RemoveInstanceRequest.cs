/*
 * Carries the id of the instance to remove. The controller fills ProviderId with the route's
 * instanceId.
 */
using MediatR;

namespace WelroMex.API.Administration.Payments.Requests
{
    public class RemoveInstanceRequest : IRequest<Unit>
    {
        public RemoveInstanceRequest(string providerId)
        {
            ProviderId = providerId;
        }

        public string ProviderId { get; }
    }
}
