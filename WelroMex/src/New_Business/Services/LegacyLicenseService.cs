using System;
using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Licensing;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Interfaces.Types;
using WelroMex.New_Core.Types;
using WelroMex.Pages;

namespace WelroMex.New_Business.Services
{
    /// <summary>
    /// Represents an implementation of the <see cref="ILicenseService"/> that
    /// reads values from the internal license manager.
    /// </summary>
    public class LegacyLicenseService : ILicenseService
    {
        private readonly ILicenseManager _licenseManager;
        private readonly IPageService _pageService;
        
        public LegacyLicenseService(ILicenseManager licenseManager, IPageService pageService)
        {
            _licenseManager = licenseManager;
            _pageService = pageService;
        }

        /// <inheritdoc />
        public IModuleLicense GetModuleLicense(IModule module)
        {
            // An unlicensed module gets a null legacy module, and ModuleLicense is built from
            // that.
            PriraTor.WebApps.Licensing.Module legacyModule = _licenseManager.TryGetModule(module.Id, out var v)
                ? v
                : null;

            return new ModuleLicense(module, legacyModule);
        }

        /// <inheritdoc />
        public int GetUsedInstances(IModule module)
        {
            // module.Id must be a PageType name, or Enum.Parse throws. The enum is parsed once for
            // every page.
            // Each page class is named after its module: RIAPage for RIA, and so on.
            return _pageService.GetPages().Count(p => p.GetType().Name == module.Id + "Page");
        }
    }
}
