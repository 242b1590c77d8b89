/*
 * Data-less MediatR request whose handler answers with an Instance array.
 */
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests
{
    public class GetInstancesRequest: IRequest<Instance[]>
    {
        
    }
}
