/*
 * Adapts the shared SettingsManager to the two store interfaces the integrations code uses,
 * registered as single instances. Each property reads the cached settings when accessed, and each
 * Save writes the settings through the same manager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using PriraTor.WebApps.Integrations.EIS;
using PriraTor.WebApps.Integrations.PriraTor;
using WelroMex.Administration;
using WelroMex.PriraTorServer;

namespace WelroMex.Integrations.Infrastructure
{
    /// <summary>
    /// Hands the site's settings to the integrations repository and the PriraTor server service.
    /// </summary>
    public class IntegrationSettingsStoresModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SettingsIntegrationInstanceStore>().As<IIntegrationInstanceStore>().SingleInstance();
            builder.RegisterType<SettingsPriraTorServerSettings>().As<IPriraTorServerSettings>().SingleInstance();
        }
    }

    /// <summary>
    /// The integration instances of the site's settings (IntegrationSettings.Instances).
    /// </summary>
    internal class SettingsIntegrationInstanceStore : IIntegrationInstanceStore
    {
        private readonly SettingsManager _settings;

        public SettingsIntegrationInstanceStore(SettingsManager settings)
        {
            _settings = settings;
        }

        public IList<SavedIntegrationInstance> Instances => _settings.Cached.IntegrationSettings.Instances;

        /// <summary>
        /// Blocks until the asynchronous save finishes because this interface's Save is
        /// synchronous; GetResult rethrows the save's own exception rather than an
        /// AggregateException.
        /// </summary>
        public void Save() => _settings.Save().GetAwaiter().GetResult();
    }

    /// <summary>
    /// The PriraTor server instances (PriraTorServer) and enabled pools (PriraTorServerPool) of the
    /// site's settings.
    /// </summary>
    internal class SettingsPriraTorServerSettings : IPriraTorServerSettings
    {
        private readonly SettingsManager _settings;

        public SettingsPriraTorServerSettings(SettingsManager settings)
        {
            _settings = settings;
        }

        public IList<Instance> Instances => _settings.Cached.PriraTorServer;

        /// <summary>
        /// Exposes only enabled pools, projected into new Pool objects and materialised with ToList
        /// on every read; with three stored pools of which one is disabled, two are returned.
        /// </summary>
        public IEnumerable<Pool> Pools => _settings.Cached.PriraTorServerPool
            .Where(pool => pool.Enabled)
            .Select(pool => new Pool { Id = pool.Id, Name = pool.Name, Description = pool.Description, Members = pool.Members })
            .ToList();

        /// <summary>
        /// Unlike the integration store, the task is returned, so the caller decides whether to
        /// await it.
        /// </summary>
        public Task Save() => _settings.Save();
    }
}
