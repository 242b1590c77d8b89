/*
 * Wraps a pool payload as a MediatR request whose handler is expected to answer with the created
 * Pool.
 */
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests
{
    public class CreatePoolRequest : IRequest<Pool>
    {
        public UpdatePoolPayload Payload { get; }

        public CreatePoolRequest(UpdatePoolPayload payload)
        {
            Payload = payload;

        }
    }
}
