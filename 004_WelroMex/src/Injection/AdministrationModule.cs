using System.IO.Abstractions;
using System.Web.Hosting;
using Autofac;
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Injection
{
    /// <summary>
    /// The store of image field images; the page model is served by LegacyPageManagementService,
    /// which DomainModule registers.
    /// </summary>
    public class AdministrationModule : Module
    {
        private const string ImageFieldsPath = "~/App_Data/_internal/images";

        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(context => new FilesystemImageFieldRepository(
                    context.Resolve<IFileSystem>(),
                    HostingEnvironment.MapPath(ImageFieldsPath)))
                .As<IImageFieldRepository>()
                .SingleInstance();
        }
    }
}
