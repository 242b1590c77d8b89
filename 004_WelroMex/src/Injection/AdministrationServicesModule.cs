using Autofac;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Licensing;
using WelroMex.Interfaces.Services;
using WelroMex.New_Business.Services;
using WelroMex.New_Business.Services.Legacy;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.Pages;

namespace WelroMex.Injection
{
    /// <summary>
    /// The same registrations of the pages, licence, settings and mail services as in
    /// ServicesModule, so that they are there while that module is not built (it waits for the
    /// scan profile and scanner services); where both load, the one registered last is resolved.
    /// </summary>
    public class AdministrationServicesModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LegacyPageService>()
                .As<IPageService>()
                .SingleInstance();

            builder.RegisterType<ResolvingPageCloner>()
                .As<IPageCloner>()
                .SingleInstance();

            builder.RegisterType<LegacyLicenseService>()
                .As<ILicenseService>()
                .SingleInstance();

            builder.RegisterType<LegacyModuleService>()
                .As<IModuleService>()
                .SingleInstance();

            builder.RegisterType<LegacyConfigurationService>()
                .As<IConfigurationService>()
                .SingleInstance();

            builder.RegisterType<JsonExportService>()
                .As<IExportService>()
                .SingleInstance();

            builder.RegisterType<SmtpService>()
                .As<ISmtpService>()
                .SingleInstance();

            builder.RegisterType<FormsPageLocator>()
                .AsImplementedInterfaces()
                .As<IPageLocator<PriraTor.WebApps.Administration.Pages.IPage>>();

            builder.RegisterType<ServicePageLocator>()
                .AsImplementedInterfaces();

            builder.RegisterType<PageLocator>()
                .AsImplementedInterfaces();

            builder.RegisterType<LicenseManager>()
                .As<ILicenseManager>()
                .SingleInstance();
        }
    }
}
