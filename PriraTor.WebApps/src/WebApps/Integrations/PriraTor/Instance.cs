using System;

namespace PriraTor.WebApps.Integrations.PriraTor
{
    /// <summary>
    /// A PriraTor server the site sends files to and fetches results from, as the settings keep
    /// it.
    /// </summary>
    public class Instance
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Base address of the server, e.g. http://capture.example:8085/.
        /// </summary>
        public string Endpoint { get; set; }

        public bool Disabled { get; set; }
    }
}
