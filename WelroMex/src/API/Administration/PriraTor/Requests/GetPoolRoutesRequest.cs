/*
 * MediatR request for the routes of one pool, carrying a fixed pool id plus two flags that the
 * controller sets from query values.
 */
using WelroMex.API.Administration.PriraTorServer.Models;
using MediatR;

namespace WelroMex.API.Administration.PriraTorServer.Requests
{
    public class GetPoolRoutesRequest: IRequest<GetPoolRoutesResponse>
    {
        /// <summary>
        /// Gets whether to return cached data or not
        /// </summary>
        public bool Cached { get; set; } = true;
        
        public System.Guid PoolId { get; }

        /// <summary>
        /// Stays false unless set; the controller copies its universalRoutes query flag here.
        /// </summary>
        public bool Universal { get; set; }

        public GetPoolRoutesRequest(System.Guid poolId)
        {
            PoolId = poolId;
        }
    }
}
