using System;

namespace PriraTor.WebApps.Administration.Infrastructure.Models
{
    /// <summary>
    /// A named set of server instances (by id) that processing stages can target.
    /// </summary>
    public class PriraTorServerPool
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid[] Members { get; set; } = new Guid[0];
        public bool Enabled { get; set; }
    }
}
