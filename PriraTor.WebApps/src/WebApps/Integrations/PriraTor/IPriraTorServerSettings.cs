using System.Collections.Generic;
using System.Threading.Tasks;
using WelroMex.PriraTorServer;

namespace PriraTor.WebApps.Integrations.PriraTor
{
    /// <summary>
    /// Where the PriraTor server instances and pools are kept: the site hands in its settings
    /// (the PriraTorServer and PriraTorServerPool lists).
    /// </summary>
    public interface IPriraTorServerSettings
    {
        /// <summary>
        /// The stored instances; changes to the list are kept by <see cref="Save"/>.
        /// </summary>
        IList<Instance> Instances { get; }

        /// <summary>
        /// The pools that can be used as a target.
        /// </summary>
        IEnumerable<Pool> Pools { get; }

        Task Save();
    }
}
