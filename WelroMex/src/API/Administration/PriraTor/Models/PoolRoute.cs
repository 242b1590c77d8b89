/*
 * Named route whose members are instance-to-route links, with a universal flag.
 */
namespace WelroMex.API.Administration.PriraTorServer.Models
{
    public class PoolRoute
    {
        public string Name { get; set; }

        public InstanceRoute[] Members { get; set; }

        public bool Universal { get; set; }
    }
}
