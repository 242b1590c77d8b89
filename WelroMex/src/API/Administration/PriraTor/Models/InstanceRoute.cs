/*
 * Links one instance identifier to one route identifier.
 */
using System;

namespace WelroMex.API.Administration.PriraTorServer.Models
{
    public class InstanceRoute
    {
        public Guid InstanceId { get; set; }

        public Guid RouteId { get; set; }
    }
}
