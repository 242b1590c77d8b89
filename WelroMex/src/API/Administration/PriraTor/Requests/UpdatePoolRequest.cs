/*
 * MediatR request pairing a pool id from the route with an update payload; its handler answers
 * with the resulting Pool.
 */
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests
{
    public class UpdatePoolRequest : IRequest<Pool>
    {
        public System.Guid Id { get; }

        public UpdatePoolPayload Payload { get; }

        public UpdatePoolRequest(System.Guid id, UpdatePoolPayload payload)
        {
            Id = id;
            Payload = payload;
        }
    }
}
