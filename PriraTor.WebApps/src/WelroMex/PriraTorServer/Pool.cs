using System;

namespace WelroMex.PriraTorServer
{
    /// <summary>
    /// A named set of PriraTor server instances (by id) that stand in for each other as one
    /// target.
    /// </summary>
    public class Pool
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public Guid[] Members { get; set; } = new Guid[0];
    }
}
