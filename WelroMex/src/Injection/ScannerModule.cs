/*
 * Registers ScanMateDriver as the one shared ScanDriver; the container knows it only as
 * ScanDriver, not by its own type.
 */
using Autofac;
using WelroMex.New_Core.Types.Internal;

namespace WelroMex.Injection
{
    public class ScannerModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ScanMateDriver>()
                .As<ScanDriver>()
                .SingleInstance();
        }
    }
}
