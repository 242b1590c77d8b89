using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Integrations.EIS;
using WelroMex.New_Core.Types.Configuration;
using Serilog;
using System.Collections.Generic;

namespace  WelroMex.New_Core.Interfaces.Factories
{
    /// <summary>
    /// Create a new Export bundle context.
    /// </summary>
    public class ExportBundleFactory
    {
        private readonly ExportBundleContext.Factory _contextFactory;
        public ExportBundleFactory(ExportBundleContext.Factory contextFactory) { _contextFactory = contextFactory; }
        /// <summary>
        /// Each call builds a new context, so items added to one context never appear in another.
        /// </summary>
        public ExportBundleContext CreateBundleContext() { return _contextFactory.Invoke(); }
    }

    /// <summary>
    /// Provide export context for a bundle. This class aggregates IExportable items across various data models, to be used in the bundle
    /// creation process.
    /// </summary>
    public class ExportBundleContext
    {
        /// <summary>
        /// Delegate that yields a new context each time it is invoked.
        /// </summary>
        public delegate ExportBundleContext Factory();

        private readonly ILogger _logger;
        /// <summary>
        /// Items keep the order they were added in; duplicates are kept.
        /// </summary>
        private readonly IList<IExportable> _items = new List<IExportable>();
        public ExportBundleContext(ILogger logger)
        {
            _logger = logger;
        }

        internal void AddExportableItem(IExportable item)
        {
            _items.Add(item);
        }

        /// <summary>
        /// Each call builds a new bundle from every item added so far. Pages go to Pages and
        /// integration instances to Integrations. Other items are left out. An item that is both
        /// goes only to Pages, because that test comes first.
        /// </summary>
        internal ExportBundle CreateBundle(bool resolveDependancies = true)
        {
            var bundle = new ExportBundle();
            foreach (var item in _items)
            {
                if (item is IAppPage page)
                {
                    AddAppPageToBundle(page, bundle, resolveDependancies);
                }
                else if (item is IIntegrationInstance instance)
                {
                    AddConnectorInstanceToBundle(instance, bundle, resolveDependancies);
                }
            }

            return bundle;
        }

        private void AddAppPageToBundle(IAppPage item, ExportBundle bundle, bool resolveDependancies = true)
        {
            bundle.Pages.Add(item);
        }

        private void AddConnectorInstanceToBundle(IIntegrationInstance instance, ExportBundle bundle, bool resolveDependancies = true)
        {

            bundle.Integrations.Add(instance);
        }

    }


}
