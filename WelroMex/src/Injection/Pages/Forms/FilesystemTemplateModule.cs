/*
 * Registers the filesystem template service as one shared instance under its interfaces. Its
 * string constructor parameter receives the app-relative templates folder under App_Data.
 */
using Autofac;
using PriraTor.WebApps.Forms.Templates;

namespace WelroMex.Injection.Pages.Forms
{
    internal class FilesystemTemplateModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<FilesystemTemplateService>()
                   .AsImplementedInterfaces()
                   .WithParameter(TypedParameter.From(@"~/App_Data/_internal/forms/templates"))
                   .SingleInstance();
        }
    }
}
