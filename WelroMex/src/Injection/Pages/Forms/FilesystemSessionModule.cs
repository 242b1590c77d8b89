/*
 * Registers the form session service as one shared instance under its interfaces. Its string
 * constructor parameter receives the app-relative sessions folder under App_Data.
 */
using Autofac;
using PriraTor.WebApps.Forms.Sessions;

namespace WelroMex.Injection.Pages.Forms
{
    internal class FilesystemSessionModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SessionService>()
                   .AsImplementedInterfaces()
                   .WithParameter(TypedParameter.From(@"~/App_Data/_internal/forms/sessions"))
                   .SingleInstance();
        }
    }
}
