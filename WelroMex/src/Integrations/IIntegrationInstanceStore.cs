using System.Collections.Generic;
using PriraTor.WebApps.Integrations.EIS;

namespace WelroMex.Integrations
{
    /// <summary>
    /// Where the site keeps its integration instances: the Instances of its integration settings.
    /// </summary>
    public interface IIntegrationInstanceStore
    {
        /// <summary>
        /// The stored instances; changes to the list are kept by <see cref="Save"/>.
        /// </summary>
        IList<SavedIntegrationInstance> Instances { get; }

        void Save();
    }
}
