using System.IO.Abstractions;
using System.Web.Hosting;
using Autofac;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Pages;

namespace WelroMex.Injection
{
    /// <summary>
    /// The page model served from the stored settings (SettingsModel comes from SettingsModule),
    /// and the store of image field images.
    /// </summary>
    public class AdministrationModule : Module
    {
        private const string ImageFieldsPath = "~/App_Data/_internal/images";

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PageManagementService>()
                .As<IPageManagementService>()
                .SingleInstance();

            builder.Register(context => new FilesystemImageFieldRepository(
                    context.Resolve<IFileSystem>(),
                    HostingEnvironment.MapPath(ImageFieldsPath)))
                .As<IImageFieldRepository>()
                .SingleInstance();
        }
    }
}
