/*
 * Registers the upload services with Autofac, sharing one upload service and one settings-based
 * target list container-wide while building a new file model factory per dependency.
 */
using Autofac;
using PriraTor.WebApps.App.Upload;
using WelroMex.MVC.Pages.Upload;
using WelroMex.MVC.Pages.Upload.Requests.Handlers;

namespace WelroMex.Injection.Pages
{
    public class UploadsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // UploadService is exposed only through its interfaces, so resolving the concrete type
            // fails.
            builder
                .RegisterType<UploadService>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder
                .RegisterType<SettingsUploadTargets>()
                .As<IUploadTargets>()
                .SingleInstance();

            // Transient, so each upload request gets its own factory instance.
            builder
                .RegisterType<UploadFileModelFactory>()
                .AsSelf()
                .InstancePerDependency();
        }
    }
}
