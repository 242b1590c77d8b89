/*
 * Server instance as sent to clients, with identifier, name, endpoint string and disabled flag.
 */
using System;

namespace WelroMex.API.Administration.PriraTorServer.Models
{
    public class Instance
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Endpoint { get; set; }

        public bool Disabled { get; set; }
    }
}
