/*
 * Instance fields a client may change; the payload carries no identifier.
 */
using System.Web;

namespace WelroMex.API.Administration.PriraTorServer.Models
{
    public class UpdateInstancePayload
    {
        public string Name { get; set; }

        public string Endpoint { get; set; }

        public bool Disabled { get; set; }
    }
}
