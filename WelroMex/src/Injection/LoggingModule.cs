/*
 * Exposes the global Serilog logger as ILogger. ExternallyOwned keeps Autofac from disposing it
 * when a scope ends.
 */
using Autofac;
using Serilog;

namespace WelroMex.Injection
{
    public class LoggingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .Register(x => Log.Logger)
                .As<ILogger>()
                .ExternallyOwned();
        }
    }
}
