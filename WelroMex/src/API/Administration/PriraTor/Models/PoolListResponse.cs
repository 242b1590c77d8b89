/*
 * Internal pool and instance list with the same shape as GetPoolsResponse.
 */
using System.Web;

namespace WelroMex.API.Administration.PriraTorServer.Models
{
    internal class PoolListResponse
    {
        public Pool[] Pools { get; set; }

        public Instance[] Instances { get; set; }
    }
}
