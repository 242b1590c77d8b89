using Autofac;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Pages;

namespace WelroMex.Injection
{
    /// <summary>
    /// The page model served from the stored settings (SettingsModel comes from SettingsModule).
    /// </summary>
    public class AdministrationModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PageManagementService>()
                .As<IPageManagementService>()
                .SingleInstance();
        }
    }
}
