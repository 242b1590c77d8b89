using System;

namespace WelroMex.PriraTorServer
{
    /// <summary>
    /// A route of a PriraTor server: a named way in for files, which the server processes as the
    /// route says.
    /// </summary>
    public class Route
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
