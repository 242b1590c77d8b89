using Autofac;
using WelroMex.Administration.ScanProfiles;
using WelroMex.New_Business.Services;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.WebAPI.Controllers.pages;

namespace WelroMex.Injection
{
    /// <summary>
    /// Scanning from the browser: the scanner service, the scan profiles, and the page helper that
    /// the web scanning page delivers its scans with.
    /// </summary>
    public class ScanningModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The same registrations as in ServicesModule, so that they are there while that module
            // is not built; where both load, the one registered last is resolved.
            builder.RegisterType<ScannerService>()
                .As<IScannerService>()
                .SingleInstance();

            builder.RegisterType<LegacyScanProfileService>()
                .As<IScanProfileService>()
                .SingleInstance();

            builder.RegisterType<PageHelper>()
                .AsSelf()
                .SingleInstance();
        }
    }
}
