/*
 * Pairs a set of pools with the instances their members refer to.
 */
namespace WelroMex.API.Administration.PriraTorServer.Models
{
    public class GetPoolsResponse
    {
        public Pool[] Pools { get; set; }

        public Instance[] Instances { get; set; }
    }
}
