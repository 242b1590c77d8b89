/*
 * Pool routing response carrying the pool, its member instances, the route entries, and cached and
 * universal flags.
 */
namespace WelroMex.API.Administration.PriraTorServer.Models
{
    public class GetPoolRoutesResponse
    {
        public Pool Pool { get; set; }

        public Instance[] Members { get; set; }

        public bool Cached { get; set; }

        public bool Universal { get; set; }

        public PoolRoute[] Route { get; set; }
    }
}
