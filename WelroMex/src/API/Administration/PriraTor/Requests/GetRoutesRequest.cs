/*
 * MediatR request for one instance's routes, keyed by an id fixed at construction.
 */
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests
{
    public class GetRoutesRequest: IRequest<Route[]>
    {
        public System.Guid InstanceId { get; }

        public GetRoutesRequest(System.Guid instanceId)
        {
            InstanceId = instanceId;
        }
    }
}
