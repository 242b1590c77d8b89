/*
 * Route as sent to clients, with its identifier held as a string.
 */
using System.Web;

namespace WelroMex.API.Administration.PriraTorServer.Models
{
    public class Route
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
