using System.IO.Abstractions;
using System.Web.Hosting;
using Autofac;
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Injection
{
    /// <summary>
    /// The store of image field images and the field mapping of the page administration; the page model
    /// is served by LegacyPageManagementService, which DomainModule registers.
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

            // The page administration handlers map fields through the post-map strategy, which runs the
            // field visitors (image fields so far).
            builder.RegisterType<API.Administration.Shared.Fields.VisitingFieldPostMapStrategy>()
                .As<API.Administration.Shared.Fields.IFieldPostMapStrategy>();
            builder.RegisterType<API.Administration.Shared.Fields.ImageFieldVisitor>()
                .AsImplementedInterfaces();
        }
    }
}
