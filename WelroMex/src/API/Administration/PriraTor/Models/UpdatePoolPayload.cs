/*
 * Pool update body with name, description and member Guids, and an Enabled flag where Pool has
 * Disabled.
 */
using System;

namespace WelroMex.API.Administration.PriraTorServer.Models
{
    public class UpdatePoolPayload
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public Guid[] Members { get; set; }

        public bool Enabled { get; set; }
    }
}
