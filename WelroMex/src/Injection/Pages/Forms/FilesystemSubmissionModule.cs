/*
 * Registers the filesystem submission service as one shared instance under its interfaces. Its
 * string constructor parameter receives the app-relative submissions folder under App_Data.
 */
using Autofac;
using PriraTor.WebApps.Forms.Submissions;

namespace WelroMex.Injection.Pages.Forms
{
    internal class FilesystemSubmissionModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<FilesystemSubmissionService>()
                   .AsImplementedInterfaces()
                   .WithParameter(TypedParameter.From(@"~/App_Data/_internal/forms/submissions"))
                   .SingleInstance();
        }
    }
}
