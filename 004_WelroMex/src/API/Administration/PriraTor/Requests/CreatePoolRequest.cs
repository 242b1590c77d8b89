using WelroMex.API.Administration.PriraTor.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTor.Requests
{
    /// <summary>
    /// Carries the pool payload to its handler; the new pool is returned as a Pool.
    /// </summary>
    public class CreatePoolRequest : IRequest<Pool>
    {
        public UpdatePoolPayload Payload { get; }

        public CreatePoolRequest(UpdatePoolPayload payload)
        {
            Payload = payload;

        }
    }
}
