using WelroMex.API.Administration.PriraTor.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTor.Requests
{
    /// <summary>
    /// Carries no data; it selects the handler that lists all instances.
    /// </summary>
    public class GetInstancesRequest: IRequest<Instance[]>
    {
        
    }
}
