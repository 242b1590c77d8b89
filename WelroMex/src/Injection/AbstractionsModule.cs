/*
 * Registers the System.IO.Abstractions FileSystem as IFileSystem, one shared instance for the
 * whole container.
 */
using System.IO.Abstractions;
using Autofac;

namespace WelroMex.Injection
{
    public class AbstractionsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<FileSystem>().As<IFileSystem>().SingleInstance();
        }
    }
}
