/*
 * Server pool with name, description, the Guid identifiers of its member instances and a disabled
 * flag.
 */
using System;

namespace WelroMex.API.Administration.PriraTorServer.Models
{
    public class Pool
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Guid[] Members { get; set; }

        public bool Disabled { get; set; }
    }
}
