/*
 * Implements the DFA output strategy interface by holding a bundle exporter and a file source
 * service locator, both supplied through the constructor and kept in read-only fields.
 */
using PriraTor.WebApps.FileSource;
using WelroMex.New_Business.Commands.Pages.Shared.Bundle;

namespace WelroMex.New_Business.Pages.DFA
{
    internal class BasicOuputStrategy : IDfaOutputStrategy
    {
        private readonly IBundleExporter _bundleExporter;
        private readonly IFileSourceServiceLocator _sourceServiceResolver;

        public BasicOuputStrategy(IBundleExporter bundleExporter, IFileSourceServiceLocator sourceServiceResolver)
        {
            _bundleExporter = bundleExporter;
            _sourceServiceResolver = sourceServiceResolver;
        }
    }
}
