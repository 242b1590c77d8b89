/*
 * Address and key that a connection test is run against.
 */
using System.Web;

namespace WelroMex.API.Administration.PriraTorServer.Models
{
    public class PriraTorServerTestRequest
    {
        public string Address { get; set; }

        public string Key { get; set; }
    }
}
