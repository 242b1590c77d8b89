/*
 * MediatR request pairing a route id with an instance payload; its handler answers with the API
 * Instance, and a validator requires the payload.
 */
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests
{
    public class UpdateInstanceRequest: IRequest<Instance>
    {
        public System.Guid Id { get; }

        public UpdateInstancePayload Instance { get; }

        public UpdateInstanceRequest(System.Guid id, UpdateInstancePayload instance)
        {
            Id = id;
            Instance = instance;
        }
    }
}
