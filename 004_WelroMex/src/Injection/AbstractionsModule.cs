using System.IO.Abstractions;
using Autofac;

namespace WelroMex.Injection
{
    public class AbstractionsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // A single shared FileSystem instance serves every IFileSystem dependency.
            builder.RegisterType<FileSystem>().As<IFileSystem>().SingleInstance();

            // App-relative paths ("~/...") resolved against the site root, for the site and the platform.
            builder.RegisterType<MVC.Helpers.PathResolverHelper>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
